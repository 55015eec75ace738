/*
 * Deals the fixed damage to the root ITakeDamage of any collider entering the trigger, skipping
 * colliders under its own root and colliders that carry an AttackZoneController.
 */
using UnityEngine;

namespace Solrovik
{
    public class BladeController : MonoBehaviour
    {
        public int damage = 10;
            
        private void OnTriggerEnter(Collider other)
        {
            if (other.transform.root != transform.root)
            {
                if (other.GetComponent<AttackZoneController>() == null)
                {
                    other.transform.root.GetComponent<ITakeDamage>()?.TakeDamage(new Damage(damage));
                }
            }
        }
    }
}
