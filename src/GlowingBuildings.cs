/*
 * Follows IsWorking with every light and particle system in its arrays. Turning on enables the
 * lights and plays the systems. Turning off disables the lights, then stops and clears the
 * particles so none are left floating.
 */
using UnityEngine;

namespace Solrovik
{
    public class GlowingBuildings : SwitchableBuilding
    {
        public Light[] lightPoints = new Light[0];
        public ParticleSystem[] particleSystems = new ParticleSystem[0];
        
        protected override void SwitchObject(bool active)
        {
            foreach (var lightPoint in lightPoints)
            {
                lightPoint.enabled = active;
            }

            foreach (var particles in particleSystems)
            {
                if (active)
                {
                    particles.Play();
                }
                else
                {
                    particles.Stop();
                    // Clear removes particles already emitted, which Stop alone would leave to
                    // finish their lifetime.
                    particles.Clear();
                }
            }
        }
    }
}
