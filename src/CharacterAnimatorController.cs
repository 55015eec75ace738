/*
 * Keeps an arms rig and a body rig in step by writing every animator parameter to both animators.
 * Movement and aim values are plain float writes. Weapon change, death and resurrection are short
 * pulses: a bool goes true and a DOTween delayed call sets it false again. Weapon changes use one
 * pending tween. Death and resurrection share a second one, so a new pulse ends the previous one
 * first.
 */
using DG.Tweening;
using UnityEngine;

namespace Solrovik
{
    public sealed class CharacterAnimatorController
    {
        /// <summary>
        /// Parameter names written to both the arms and the body animator, so each name has to
        /// exist in both controllers for the rigs to react together.
        /// </summary>
        public const string AXIS_Y = "AxisY";
        public const string AXIS_X = "AxisX";
        public const string MOVEMENT_SPEED = "MovementSpeed";
        public const string CROUCH_VALUE = "CrouchValue";
        public const string HORIZONTAL_MOVEMENT = "Horizontal";
        public const string VERTICAL_MOVEMENT = "Vertical";
        
        public const string WEAPON_INDEX = "WeaponIndex";
        public const string WEAPON_GET = "Get";
        public const string WEAPON_SHOT = "IsShot";
        public const string WEAPON_SHOOTING = "IsShooting";
        public const string WEAPON_RELOAD = "IsReload";
        public const string WEAPON_AIM = "IsAim";
        public const string WEAPON_HIDE = "IsHide";
        public const string WEAPON_CAN_SHOOT = "CanShoot";
        public const string WEAPON_CAN_RELOAD = "CanReload";
        public const string WEAPON_IS_AIMING = "IsAiming";
        public const string WEAPON_CHANGE = "IsChangeWeapon";
        public const string JUMP = "IsJump";
        
        public const string DEAD = "IsDead";
        public const string RESURRECTED = "IsResurrected";

        /// <summary>
        /// Seconds that WEAPON_CHANGE stays true after the most recent SetWeapon call.
        /// </summary>
        private const float WEAPON_CHANGE_TIME = 0.5f;
        
        private Animator _armsAnimator;
        private Animator _bodyAnimator;

        /// <summary>
        /// _weaponChangeTween holds the pending clear of the weapon-change flag. _deathTween is
        /// shared by OnDead and OnResurrect, so starting either pulse cuts the other one short.
        /// </summary>
        private Tween _weaponChangeTween;
        private Tween _deathTween;
        
        public Animator ArmsAnimator => _armsAnimator;
        public Animator BodyAnimator => _bodyAnimator;

        public CharacterAnimatorController(Animator armsAnimator, Animator bodyAnimator)
        {
            _armsAnimator = armsAnimator;
            _bodyAnimator = bodyAnimator;
        }

        public void SetTrigger(string triggerName)
        {
            _armsAnimator.SetTrigger(triggerName);
            _bodyAnimator.SetTrigger(triggerName);
        }

        public void SetBool(string boolName, bool value)
        {
            _armsAnimator.SetBool(boolName, value);
            _bodyAnimator.SetBool(boolName, value);
        }
        
        /// <summary>
        /// Writes the index and raises the change flag on both rigs. Two calls 0.3 s apart keep the
        /// flag true until 0.8 s after the first call, because the second call restarts the 0.5 s
        /// timer.
        /// </summary>
        public void SetWeapon(int weaponIndex)
        {
            _armsAnimator.SetInteger(WEAPON_INDEX, weaponIndex);
            _armsAnimator.SetBool(WEAPON_CHANGE, true);
            _bodyAnimator.SetInteger(WEAPON_INDEX, weaponIndex);
            _bodyAnimator.SetBool(WEAPON_CHANGE, true);
            // Kills any pending change tween so an older delayed callback cannot clear the flag
            // for this newer change, which clears it after WEAPON_CHANGE_TIME.
            if (_weaponChangeTween != null)
            {
                _weaponChangeTween.Kill();
            }
            _weaponChangeTween = DOVirtual.DelayedCall(WEAPON_CHANGE_TIME, OnWeaponChanged);
        }

        /// <summary>
        /// Delayed-call target that lowers the change flag on both animators once the 0.5 s window
        /// has passed.
        /// </summary>
        private void OnWeaponChanged()
        {
            _armsAnimator.SetBool(WEAPON_CHANGE, false);
            _bodyAnimator.SetBool(WEAPON_CHANGE, false);
            Debug.Log("After weapon set");
        }

        public void SetMoveSpeed(float speed)
        {
            _armsAnimator.SetFloat(MOVEMENT_SPEED, speed);
            _bodyAnimator.SetFloat(MOVEMENT_SPEED, speed);
        }

        public void SetCrouchValue(float value)
        {
            _armsAnimator.SetFloat(CROUCH_VALUE, value);
            _bodyAnimator.SetFloat(CROUCH_VALUE, value);
        }

        public void SetAxisY(float value)
        {
            _armsAnimator.SetFloat(AXIS_Y, value);
            _bodyAnimator.SetFloat(AXIS_Y, value);
        }
        
        public void SetAxisX(float value)
        {
            _armsAnimator.SetFloat(AXIS_X, value);
            _bodyAnimator.SetFloat(AXIS_X, value);
        }

        public void SetHorizontalMovement(float value)
        {
            _armsAnimator.SetFloat(HORIZONTAL_MOVEMENT, value);
            _bodyAnimator.SetFloat(HORIZONTAL_MOVEMENT, value);
        }
        
        public void SetVerticalMovement(float value)
        {
            _armsAnimator.SetFloat(VERTICAL_MOVEMENT, value);
            _bodyAnimator.SetFloat(VERTICAL_MOVEMENT, value);
        }

        /// <summary>
        /// DEAD is held true for 0.25 s. Completing the earlier tween runs its callback at once, so
        /// a pending DEAD or RESURRECTED flag is set false before the new pulse starts.
        /// </summary>
        public void OnDead()
        {
            if (_deathTween != null)
            {
                _deathTween.Complete();
            }
            SetBool(DEAD, true);
            _deathTween = DOVirtual.DelayedCall(0.25f, () =>
            {
                SetBool(DEAD, false);
            });
        }

        /// <summary>
        /// Like OnDead, but RESURRECTED stays true for 0.5 s. A death pulse still running is
        /// finished first, which clears DEAD right away.
        /// </summary>
        public void OnResurrect()
        {
            if (_deathTween != null)
            {
                _deathTween.Complete();
            }
            SetBool(RESURRECTED, true);
            _deathTween = DOVirtual.DelayedCall(0.5f, () =>
            {
                SetBool(RESURRECTED, false);
            });
        }
    }
}
