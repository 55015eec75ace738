// Stand-in for Knife's effects: an emitter that plays every particle system under it at once.
using UnityEngine;

namespace Knife.Effects
{
    public class ParticleGroupEmitter : MonoBehaviour
    {
        /// <summary>Plays every particle system under the emitter once: ParticleSystem.Play already plays a
        /// system's child systems, so only the systems with no system above them (inside the emitter) are called.</summary>
        public void PlayAll()
        {
            foreach (var particles in GetComponentsInChildren<ParticleSystem>(true))
                if (!UnderAnotherSystem(particles.transform))
                    particles.Play();
        }

        private bool UnderAnotherSystem(Transform child)
        {
            for (var parent = child == transform ? null : child.parent; parent != null; parent = parent == transform ? null : parent.parent)
                if (parent.GetComponent<ParticleSystem>() != null)
                    return true;
            return false;
        }
    }
}
