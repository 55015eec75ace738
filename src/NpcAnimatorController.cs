/*
 * Wraps an NPC's Animator with named parameter setters and a timed hit flag. A hit sets the hit
 * bool, and a DOTween delayed call clears it after a quarter second; further hits during that
 * window are ignored.
 */
using DG.Tweening;
using UnityEngine;

namespace Solrovik
{
    public sealed class NpcAnimatorController
    {
        public Animator Animator => _animator;

        /// <summary>
        /// These strings must match the parameter names in the Animator controller asset.
        /// </summary>
        public const string MOVEMENT_SPEED = "MovementSpeed";
        public const string WEAPON_SHOT = "IsShot";
        public const string WEAPON_RELOAD = "IsReload";
        public const string DEAD = "IsDead";
        public const string GET_HIT = "IsHit";
        public const string STUPIDITY_ATTACK = "IsStupidityAttack";
        public const string CRAZY_RUN = "IsCrazyRun";
        public const string CROUCH_VALUE = "CrouchValue";
        public const string WEAPON_SPECIAL_ATTACK = "IsSpecialAttack";
        public const string JUMP = "IsJump";

        public const float HIT_DURATION = 0.25f;

        private Animator _animator = null;

        private DG.Tweening.Tween _animationTween;

        /// <summary>
        /// True from OnGetHit until OnHitEnd runs; while it is set, new hits cannot restart the
        /// timer.
        /// </summary>
        private bool _isBeingHit;

        public NpcAnimatorController(Animator animator)
        {
            _animator = animator;
        }

        public void SetTrigger(string triggerName)
        {
            _animator.SetTrigger(triggerName);
        }

        public void SetBool(string boolName, bool value)
        {
            _animator.SetBool(boolName, value);
        }

        public void SetMoveSpeed(float speed)
        {
            _animator.SetFloat(MOVEMENT_SPEED, speed);
        }

        public void SetCrouchValue(float value)
        {
            _animator.SetFloat(CROUCH_VALUE, value);
        }

        /// <summary>
        /// Kills the tween scheduled by OnGetHit, so the hit-end callback does not run after death.
        /// </summary>
        public void OnDead()
        {
            _animationTween.Kill();
        }

        public void OnGetHit()
        {
            if (_isBeingHit == false)
            {
                _isBeingHit = true;
                SetBool(GET_HIT, _isBeingHit);
                // Killing any earlier tween before replacing the reference keeps only one hit-end
                // call pending.
                if (_animationTween != null)
                {
                    _animationTween.Kill();
                }
                _animationTween = DOVirtual.DelayedCall(HIT_DURATION, OnHitEnd);
            }
        }

        private void OnHitEnd()
        {
            _animationTween.Kill();
            _isBeingHit = false;
            // The delayed call can fire after the Animator is destroyed; Unity's null check
            // catches that case, and the flag is still reset.
            if (_animator != null)
            {
                SetBool(GET_HIT, _isBeingHit);
            }
        }

        public void OnAttack(bool value)
        {
            SetBool(WEAPON_SHOT, value);
        }

        public void OnStupidityAttack(bool value)
        {
            SetBool(STUPIDITY_ATTACK, value);
        }

        public void OnCrazyRun(bool value)
        {
            SetBool(CRAZY_RUN, value);
        }
    }
}
