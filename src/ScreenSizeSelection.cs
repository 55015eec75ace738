/*
 * Cycles through Screen.resolutions with the SwitchButton arrows, applying each one with the
 * current full-screen flag and showing it as text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class ScreenSizeSelection : SwitchButton
    {
        [Header("UI")] public Text changedText;

        private bool _fullScreen = true;
        
        void Awake()
        {
            onSwitchElement += SetResoultion;
            // currentIndex starts at 0 whatever resolution is active, so the first "next" press
            // picks index 1.
            maxIndex = Screen.resolutions.Length - 1;
        }

        private void OnEnable()
        {
            // On open, the label shows the current resolution rather than the last one picked from
            // the list.
            changedText.text = Screen.currentResolution.ToString();
        }

        public void SetResoultion(int index)
        {
            Resolution resolution = Screen.resolutions[index];
            Screen.SetResolution(resolution.width, resolution.height, _fullScreen);
            changedText.text = resolution.ToString();
        }
        
        public void SetFullScreen(bool value)
        {
            _fullScreen = value;
            // Reapplies the current size so that only the window mode changes; in a window,
            // currentResolution would be the desktop's.
            Screen.SetResolution(Screen.width, Screen.height, _fullScreen);
        }
    }
}
