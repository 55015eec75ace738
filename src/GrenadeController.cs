/*
 * A physics-driven grenade that the thrower pushes through AddForceToGrenade. Update counts
 * detonationTime down by frame time, and once it reaches zero the grenade explodes through
 * ExplosionController, credited to Owner, and destroys itself.
 */
using UnityEngine;

namespace Solrovik
{
    [RequireComponent(typeof(Rigidbody))]
    public class GrenadeController : MonoBehaviour
    {
        [Header("Explosion Settings")]
        public GameObject explosionEffect;
        public AudioSource explosionSoundSource;
        public float detonationTime = 5f;
        public float explosionRadius = 5f;
        public int explosionDamage = 100;
        public float effectLifeTime = 10f;

        private Rigidbody _rigidbody;

        /// <summary>
        /// The player who threw it, credited with its explosion.
        /// </summary>
        public ITakeDamage Owner { get; set; }

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
        }

        private void Update()
        {
            // The check runs before the decrement, so with detonationTime 0.01 and 0.02-second
            // frames the grenade explodes on the second frame, not the first.
            if (detonationTime <= 0)
            {
                MakeExplosion();
            }
            detonationTime -= Time.deltaTime;
        }

        public void AddForceToGrenade(Vector3 throwDirection, float force)
        {
            // The direction is normalized, so only force sets the magnitude of the push.
            _rigidbody.AddForce(throwDirection.normalized * force);
        }

        public void MakeExplosion()
        {
            ExplosionController.MakeExplosion(explosionEffect, transform.position, explosionRadius, explosionDamage, effectLifeTime, Owner, explosionSoundSource);
            Destroy(gameObject);
        }
    }
}
