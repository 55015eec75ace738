/*
 * Any collider entering replaces player, with null when it has no PlayerState, and any collider
 * leaving clears it.
 */
using UnityEngine;

namespace Solrovik
{
    [RequireComponent(typeof(SphereCollider))]
    public class PlayerTrigger : MonoBehaviour
    {
        public PlayerState player { get; private set; } = null;

        private void OnTriggerEnter(Collider other)
        {
            player = other.GetComponent<PlayerState>();
        }

        private void OnTriggerExit(Collider other)
        {
            player = null;
        }
    }
}
