/*
 * Lets the player climb while the building is working. Entering the trigger with the Player tag
 * caches the player's CharacterController and PlayerMovement. While inside, holding W or S zeroes
 * movementY and moves the controller upward. Leaving clears the cached references.
 */
using UnityEngine;

namespace Solrovik
{
    public class StairsController : SwitchableBuilding
    {
        public bool IsUsing { get; private set; }
        
        public float climbingSpeed = 1.0f;

        private CharacterController _characterController;
        private PlayerMovement _playerMovement;
        
        private void Update()
        {
            if (IsWorking && IsUsing)
            {
                // W and S both move the player up; neither key moves them down.
                if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S))
                {
                    _playerMovement.movementY = 0.0f;
                    if (_characterController.velocity.y < climbingSpeed)
                    {
                        // The upward step is climbingSpeed plus the size of the current vertical
                        // velocity, so a fall is cancelled first. For example, with a speed of 1
                        // and a vertical velocity of -2, the player moves at 3 units per second up
                        // for that frame.
                        _characterController.Move((Vector3.up * (climbingSpeed + Mathf.Abs(_characterController.velocity.y)) * Time.deltaTime));
                    }
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
                IsUsing = true;
                _characterController = other.GetComponent<CharacterController>();
                _playerMovement = other.GetComponent<PlayerMovement>();
                _playerMovement.movementY = 0.0f;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
                IsUsing = false;
                _characterController = null;
                _playerMovement = null;
            }
        }
    }
}
