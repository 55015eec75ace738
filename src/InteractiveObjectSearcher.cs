/*
 * Casts a ray forward from this object each frame to find an InteractivityController on the root
 * of whatever it hits within interactiveDistance. While a target is held, the HUD interaction
 * prompt is shown and the "Interact" button invokes the target's event. The target is dropped when
 * the ray misses or hits a different root.
 */
using UnityEngine;

namespace Solrovik {
    public class InteractiveObjectSearcher : MonoBehaviour
    {
        public float interactiveDistance = 2.0f;
        
        private InteractivityController _objectOfInteraction;
        public InteractivityController IsInteractsWith
        {
            get
            {
                return _objectOfInteraction;
            }
            // Every assignment, including null, turns the HUD prompt on or off.
            private set
            {
                _objectOfInteraction = value;
                Singleton<HUDController>.Instance.InteractivePrompt
                    .SetActive(value != null ? true : false);
            }
        }

        private void Update()
        {
            UpdateInteractiveLogic();
        }

        private void UpdateInteractiveLogic()
        {
            if (IsInteractsWith == null)
            {
                if (Physics.Raycast(new Ray(transform.position, transform.forward), 
                    out RaycastHit hitInfo, interactiveDistance))
                {
                    // The component is looked up on the hit collider's root, so a hit on any child
                    // collider counts. When the root has none, the property is set back to null
                    // and the search retries next frame.
                    IsInteractsWith = hitInfo.collider.transform.root
                        .GetComponent<InteractivityController>();
                    if (IsInteractsWith == null)
                        return;
                    IsInteractsWith.InteractingObject = gameObject;
                }
            }
            else
            {
                if (Physics.Raycast(new Ray(transform.position, transform.forward), 
                    out RaycastHit hitInfo, interactiveDistance))
                {
                    // The target was found on a root, so comparing roots keeps it while the ray
                    // hits any of its colliders.
                    if (hitInfo.collider.transform.root != IsInteractsWith.transform)
                    {
                        IsInteractsWith = null;
                    }
                    else
                    {
                        // Only checked on frames after detection, because this branch runs only
                        // once a target is already held.
                        if (Input.GetButtonDown("Interact"))
                            IsInteractsWith.OnInteractionEvent.Invoke();
                    }
                }
                else
                {
                    IsInteractsWith = null;
                }
            }
        }
    }
}
