/*
 * Marks an object as interactable, with an event to run and the object currently aiming at it.
 */
using UnityEngine;

namespace Solrovik
{

    public class InteractivityController : MonoBehaviour
    {
        public GameObject InteractingObject { get; set; }
        public UnityEngine.Events.UnityEvent OnInteractionEvent
            = new UnityEngine.Events.UnityEvent();
    }

}
