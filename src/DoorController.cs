/*
 * Swings a door open or closed on each SwitchDoor call. Opening turns it to +90 or -90 degrees of
 * yaw depending on which side of the frame the interacting object stands. Closing returns it to 0.
 * Each switch replaces the running coroutine, which lerps the local angles until the door's right
 * axis is within 5 degrees of the goal axis, then snaps to the goal. _lastEulerAngles holds the
 * last angles reached and is where each lerp starts.
 */
using System.Collections;
using UnityEngine;

namespace Solrovik
{
    [RequireComponent(typeof(InteractivityController))]
    public class DoorController : MonoBehaviour
    {
        public Transform door;
        public float doorSpeed = 3.0f;

        private Vector3 _lastEulerAngles = Vector3.zero;
        private IEnumerator ISwitchDoor;

        private InteractivityController _interactivityController;
        public bool IsOpen { get; set; }

        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            _interactivityController = GetComponent<InteractivityController>();
            _lastEulerAngles = door.localEulerAngles;
        }

        public void SwitchDoor()
        {
            if (!IsOpen)
            {
                var newEulerAngles = door.localEulerAngles;
                
                // An interacting object less than 90 degrees from the frame's forward, that is in
                // front of it, gives +90; otherwise -90. For example, an object straight ahead is
                // at 0 degrees, so the door opens to +90.
                newEulerAngles.y = Vector3.Angle((_interactivityController.InteractingObject.transform.position - transform.position),
                    transform.forward) < 90.0f ? 90.0f : -90.0f;

                if (ISwitchDoor != null)
                {
                    StopCoroutine(ISwitchDoor);
                }

                ISwitchDoor = ISwitchingDoor(newEulerAngles);
                StartCoroutine(ISwitchDoor);
                
                IsOpen = true;
            }
            else
            {
                var newEulerAngles = door.localEulerAngles;
                newEulerAngles.y = 0.0f;
                
                // The opening swing is stopped first so that two coroutines never write the door
                // angles at the same time.
                StopCoroutine(ISwitchDoor);
                ISwitchDoor = ISwitchingDoor(newEulerAngles);
                StartCoroutine(ISwitchDoor);
                
                IsOpen = false;
            }
        }

        private IEnumerator ISwitchingDoor(Vector3 newEulerAngles)
        {
            // A closing goal has y of 0, so it enters neither loop and the door snaps shut in one
            // step.
            if (newEulerAngles.y > 0.0f)
            {
                var last = _lastEulerAngles;

                // A yaw of +90 turns the door's right to the back of its frame.
                while (Vector3.Angle(door.right, -transform.forward) > 5.0f)
                {
                    // The lerp starts from the last tracked value, not from the door's current
                    // angles. The factor is doorSpeed times the frame time; for example, 3 × 0.02
                    // covers 6% of the remaining gap each frame.
                    last = Vector3.Lerp(last, newEulerAngles, doorSpeed * Time.deltaTime);
                    door.localEulerAngles = last;
                    yield return new WaitForEndOfFrame();
                }
            }
            else if (newEulerAngles.y < 0.0f)
            {
                var last = _lastEulerAngles;

                while (Vector3.Angle(door.right, transform.forward) > 5.0f)
                {
                    last = Vector3.Lerp(last, newEulerAngles, doorSpeed * Time.deltaTime);
                    door.localEulerAngles = last;
                    yield return new WaitForEndOfFrame();
                }
            }
            
            // The reached angles are stored as the starting point for the next swing, and the door
            // is set exactly to the goal.
            _lastEulerAngles = newEulerAngles;
            door.localEulerAngles = newEulerAngles;
        }
    }
}
