/*
 * Keeps mouse sensitivity in the PlayerPrefs key "Mouse_Sensitivity" and announces each change
 * through the static SensitivityChanged event.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Solrovik
{
    [RequireComponent(typeof(Slider))]
    public class SensitivitySlider : MonoBehaviour
    {
        public const float BASE_SENSITIVITY = 4f;
        public static event Action SensitivityChanged;
        /// <summary>
        /// Reads 0 when the key has never been saved.
        /// </summary>
        public static float Sensitivity => PlayerPrefs.GetFloat("Mouse_Sensitivity");
        
        private void Awake()
        {
            var slider = GetComponent<Slider>();
            slider.onValueChanged.AddListener((value) => {Sensa(slider.value);});
            // This assignment comes after the listener is added, so when it changes the value it
            // triggers a save and raises SensitivityChanged.
            slider.value = Sensitivity;
        }

        public static void Sensa(float sensa)
        {
            PlayerPrefs.SetFloat("Mouse_Sensitivity", sensa);
            PlayerPrefs.Save();
            
            SensitivityChanged?.Invoke();
        }
    }   
}
