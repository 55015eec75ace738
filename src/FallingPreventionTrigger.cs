/*
 * Catches anything targetable whose root enters the trigger and moves it onto nearby ground.
 * OnTriggerEnter locks a player's controls and disables its CharacterController. PlaceBackToGround
 * then tries eight points around the target, and IsThereGround raycasts straight down at each one.
 * The first hit teleports the target there and re-enables the player's controls and controller.
 */
using UnityEngine;

namespace Solrovik
{
	[RequireComponent(typeof(Collider))]
	public sealed class FallingPreventionTrigger : MonoBehaviour
	{
		private const int DISTANCE_TO_LOOK_FOR_GROUND = 5;
		private const int HEIGHT_OFFSET = 1;
		private const int MAX_HEIGHT = 1000;

		[SerializeField] private LayerMask _groundLayer;

		private RaycastHit _grounHit;
		private CharacterController _characterController;
		private bool _isPlayer;

		private void OnTriggerEnter(Collider other)
		{
			if (other.transform.root.TryGetComponent(out ITargetable target))
			{
                // _isPlayer and _characterController are fields shared with PlaceBackToGround and
                // are overwritten for each object that enters.
                _isPlayer = target is PlayerController;

                if (_isPlayer)
                {
                    _characterController = target.Transform.GetComponent<CharacterController>();
                    (target as PlayerController).IsControlLocked = true;
                    // The controller is disabled before the teleport because an enabled
                    // CharacterController can override a directly assigned transform position.
                    _characterController.enabled = false;
                }

                PlaceBackToGround(target);
			}
		}

		private void PlaceBackToGround(ITargetable target)
		{
            // Both signs run -1, 0, 1 with the centre pair skipped, giving eight probes 5 units
            // along forward, right or both. Diagonal probes are about 7.07 units away. The first
            // probe tried is (-1, -1), behind and to the left of the target.
            for (int forwardSign = -1; forwardSign < 2; forwardSign++)
            {
                for (int rightSign = -1; rightSign < 2; rightSign++)
                {
                    if (forwardSign == 0 && rightSign == 0)
                    {
                        continue;
                    }

                    Vector3 position;
                    if (IsThereGround(target.Transform, forwardSign * DISTANCE_TO_LOOK_FOR_GROUND, rightSign * DISTANCE_TO_LOOK_FOR_GROUND, out position))
                    {
                        target.Transform.position = position;

                        if (_isPlayer)
                        {
                            (target as PlayerController).IsControlLocked = false;
                            _characterController.enabled = true;
                        }

                        return;
                    }
                }
            }
        }

        private bool IsThereGround(Transform targetTransform, int movementForward, int movementRight, out Vector3 groundedPosition)
        {
            Vector3 heightCheckingPosition = targetTransform.position + targetTransform.forward * movementForward + targetTransform.right * movementRight;
            // The ray starts at height 1000 and runs 2000 units down, so ground between y = 1000
            // and y = -1000 under the probe is found, with trigger colliders ignored.
            heightCheckingPosition.y = MAX_HEIGHT;

            if (Physics.Raycast(heightCheckingPosition, Vector3.down, out _grounHit, 2000, _groundLayer, QueryTriggerInteraction.Ignore))
            {
                // The target is placed 1 unit above the hit point.
                groundedPosition = _grounHit.point + Vector3.up * HEIGHT_OFFSET;
                return true;
            }

            groundedPosition = Vector3.zero;
            return false;
        }
    }
}
