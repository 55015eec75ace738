/*
 * Plays a clip on one of three audio sources picked by a numeric id.
 */
using UnityEngine;

namespace Solrovik
{
    public sealed class NpcAudioController
    {
        private AudioSource _weaponAudioSource = default;
        private AudioSource _hitAudioSource = default;
        private AudioSource _stepAudioSource = default;

        public NpcAudioController(AudioSource weaponAudioSource, AudioSource hitAudioSource, AudioSource stepAudioSource)
        {
            _weaponAudioSource = weaponAudioSource;
            _hitAudioSource = hitAudioSource;
            _stepAudioSource = stepAudioSource;
        }

        public void PlayClip(AudioClip clip, int id)
        {
            AudioSource source = default;

            // Ids 0 and 1 use the step source, 2 and any unknown id the weapon source, 3 the hit
            // source, and 4 the hit source unparented so it stays in place in the world instead of
            // following its parent.
            switch (id)
            {
                case 0:
                case 1:
                    source = _stepAudioSource;
                    break;
                case 2:
                    source = _weaponAudioSource;
                    break;
                case 3:
                    source = _hitAudioSource;
                    break;
                case 4:
                    source = _hitAudioSource;
                    source.transform.SetParent(null);
                    break;
                default:
                    source = _weaponAudioSource;
                    break;
            }

            if (source != null)
            {
                // Setting the clip and playing restarts this source, cutting off whatever it was
                // playing.
                source.clip = clip;
                source.Play();
            }
        }
    }
}
