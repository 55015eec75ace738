using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// A weapon's sounds: the shot, the reload and taking the weapon out.
    /// </summary>
    public class WeaponSoundManager : MonoBehaviour
    {
        public AudioClip shotClip;
        [SerializeField] private AudioClip _reloadClip;
        [SerializeField] private AudioClip _getWeaponClip;
        [SerializeField] private AudioSource _audioSource;

        public void PlayShotClip() => _audioSource.PlayOneShot(shotClip);

        public void PlayReloadClip() => _audioSource.PlayOneShot(_reloadClip);

        public void PlayGetWeaponClip() => _audioSource.PlayOneShot(_getWeaponClip);
    }
}
