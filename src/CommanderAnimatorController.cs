/*
 * Wraps an Animator so callers drive animations through fixed parameter names. SetMoveSpeed writes
 * the MovementSpeed float, and OnAttack sets the IsShot bool.
 */
using UnityEngine;

namespace Solrovik
{
	public sealed class CommanderAnimatorController
	{
		public const string MOVEMENT_SPEED = "MovementSpeed";
		public const string WEAPON_SHOT = "IsShot";
		public const string WEAPON_RELOAD = "IsReload";

		private Animator _animator;

		public Animator Animator => _animator;

		public CommanderAnimatorController(Animator animator)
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

		/// <summary>
		/// Routes through SetBool, so attack state shares the same path as any other bool
		/// parameter.
		/// </summary>
		public void OnAttack(bool value)
		{
			SetBool(WEAPON_SHOT, value);
		}
	}
}
