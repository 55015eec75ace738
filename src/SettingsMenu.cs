/*
 * Provides handlers for a settings screen. Three float handlers write the mixer's exposed "sound",
 * "music" and "effects" parameters unchanged. Two bool handlers switch fullscreen and vertical
 * sync. Start caches the display's supported resolutions.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using RectTransform = UnityEngine.RectTransform;

namespace Solrovik
{
    public class SettingsMenu : MonoBehaviour
    {
        public AudioMixer audioMixer;
        public RectTransform ToggleNumberFrames;

        Resolution[] _resolutions;
        public ScrollRect scrollBar;

        private void Start()
        {
            _resolutions = Screen.resolutions;

        }
        public void GeneralSound(float sound)
        {
            audioMixer.SetFloat("sound", sound);
        }
        public void MusicSound(float music)
        {
            audioMixer.SetFloat("music", music);
        }
        public void EffectsSound(float effects)
        {
            audioMixer.SetFloat("effects", effects);
        }
        public void SetFullScreen(bool isFullScreen)
        {
            Screen.fullScreen = isFullScreen;
        }
        public void ChangeFrameRate(bool vsync)
        {
            // A vSyncCount of 1 waits for every vertical blank, capping frames at the display's
            // refresh rate; 0 turns sync off, so Application.targetFrameRate or the hardware
            // limits the rate instead.
            if (vsync)
            {
                QualitySettings.vSyncCount = 1;
            }
            else
            {
                QualitySettings.vSyncCount = 0;
            }
        }
    }
}
