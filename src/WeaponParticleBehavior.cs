/*
 * Exposes the inspector-assigned shooting particle system as a read-only property.
 */
using UnityEngine;

namespace Solrovik
{
    public sealed class WeaponParticleBehavior : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem _shootingParticles;
        public ParticleSystem ShootingParticles => _shootingParticles;
    }
}
