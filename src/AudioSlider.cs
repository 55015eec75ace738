/*
 * Binds a UI slider to one saved volume preference: Awake loads the stored value, and every later
 * change is saved through AudioManager and written to the mixer parameter named after the
 * eAudioVolume member.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Solrovik
{
	[RequireComponent(typeof(Slider))]
	public class AudioSlider : MonoBehaviour
	{
		[SerializeField] private AudioMixer _audioMixer = default;
		[SerializeField] private AudioManager.eAudioVolume volumePreference;
        private void Awake()
        {
            Slider slider = GetComponent<Slider>();
			slider.value = Singleton<AudioManager>.Instance.GetSavedData(volumePreference);
			slider.onValueChanged.AddListener(UpdateAudioSettings);
			// Invoking once here pushes the loaded value to the mixer, because the value was
			// assigned before the listener was added and so never reached UpdateAudioSettings.
			slider.onValueChanged?.Invoke(slider.value);
		}

		public void UpdateAudioSettings(float value)
		{
            Singleton<AudioManager>.Instance.SetVolume(volumePreference, value);
			_audioMixer.SetFloat(volumePreference.ToString(), value);
        }

		public void SetAudioVolume(float volume)
		{
		
		}

	}
}
