/*
 * Spawns an explosion effect, damages bodies in its radius, shakes the camera when the player is
 * near and plays an optional sound. Damage is dealt only when NetworkMainController.IsMainControl
 * is true. Each root object with a non-trigger collider in the sphere is counted once. Damage
 * falls linearly from full at the center to zero at the radius and is halved for the owner's team.
 * The effect object is destroyed after lifeTime.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solrovik
{
    public abstract class ExplosionController
    {
        public static void MakeExplosion(GameObject explosionEffect, 
            Vector3 explosionPosition, 
            float explosionRadius, 
            int damage, 
            float lifeTime, 
            ITakeDamage owner, 
            AudioSource audioSource = null,
            Quaternion explosionUpDirection = default)
        {
            var explosion = Object.Instantiate(explosionEffect, explosionPosition, explosionUpDirection);
            // Parenting the sound to the effect makes it part of the effect, which is destroyed
            // after lifeTime.
            audioSource?.transform.SetParent(explosion.transform);
            Object.Destroy(explosion, lifeTime);

            if (NetworkMainController.IsMainControl)
            {
                var hitColliders = Physics.OverlapSphere(explosionPosition, explosionRadius);

                var bodiesInExplosion = new List<Transform>(0);
                for (int i = 0; i < hitColliders.Length; i++)
                {
                    if (!hitColliders[i].isTrigger)
                    {
                        // Only root transforms are compared, so a body with several colliders
                        // takes damage once.
                        var body = bodiesInExplosion.Find(e => e == hitColliders[i].transform.root);
                        if (body == null)
                        {
                            bodiesInExplosion.Add(hitColliders[i].transform.root);
                        }
                    }
                }

                foreach (var body in bodiesInExplosion)
                {
                    // For example, with a radius of 5 and a body root 2 units away, the factor is
                    // 1 - 0.4 = 0.6. The root can be farther away than the collider that
                    // overlapped, which the clamp turns into 0.
                    float damageFactor = 1.0f - (Vector3.Distance(body.position, explosionPosition) / explosionRadius);
                    damageFactor = Mathf.Clamp(damageFactor, 0.0f, 1.0f);

                    var takeDamage = body.GetComponent<ITakeDamage>();
                    if (takeDamage == null)
                    {
                        continue;
                    }

                    // The int cast truncates. With damage 10 and a factor of 0.6, an enemy takes 6
                    // and a member of the owner's team takes 3. Damage 1 with the same factor
                    // gives 0.
                    var explosionDamage = new Damage(takeDamage.Target.TeamId == owner.Target.TeamId  ? (int)((damage * damageFactor) / 2) : (int)(damage * damageFactor), owner);

                    takeDamage.TakeDamage(explosionDamage);
                }
            }

            // The shake does not depend on network control. It runs within 15 units, with a force
            // of 1 minus the distance over 100, so the force ranges from 0.85 to 1; at 10 units it
            // is 0.9.
            float distanceToPlayer = Vector3.Distance(PlayerState.Instance.transform.position, explosionPosition);
            if (distanceToPlayer <= 15)
            {
                float shakeForce = 1.0f - distanceToPlayer / 100;
                PlayerState.Instance.StartCoroutine(CameraShake.Shake(Camera.main, .3f, shakeForce, .3f, .3f));
            }

            audioSource?.Play();
        }

    }
}
