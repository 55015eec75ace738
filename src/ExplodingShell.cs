/*
 * A Bullet subclass that, on hit, triggers an explosion at its own position through
 * ExplosionController and then runs the base hit handling.
 */
using UnityEngine;

namespace Solrovik
{
    public class ExplodingShell : Bullet
    {
        [Header("Explosion Settings")]
        public GameObject explosionEffect;
        public AudioSource explosionSoundSource;
        public float explosionRadius = 5f;
        public int explosionDamage = 100;
        public float effectLifeTime = 10f;

        protected override void OnHit(Collision collision)
        {
            // A replayed shell still shows the effect and plays the sound, but passes zero damage.
            ExplosionController.MakeExplosion(explosionEffect, transform.position, explosionRadius, IsReplayed ? 0 : explosionDamage, effectLifeTime, Owner, explosionSoundSource);
            base.OnHit(collision);
        }
    }
}
