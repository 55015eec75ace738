/*
 * Cycles through the Languages values with the SwitchButton arrows and applies each one to
 * LocalizationManager. The label shows the enum name of the current language. maxIndex is the
 * value count minus two, so cycling never reaches the last Languages value. For example, with four
 * values the indices run 0 to 2.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class LanguageSelection : SwitchButton
    {
        [Header("UI")] public Text changedText;

        /// <summary>
        /// Enum.GetName returns null when currentIndex matches no Languages value.
        /// </summary>
        string _currentLanguageString => Enum.GetName(typeof(Languages), currentIndex);

        void Awake()
        {
            onSwitchElement += SwitchLanguage;
            maxIndex = Enum.GetValues(typeof(Languages)).Length - 2;
            currentIndex = (int) LocalizationManager.Instance.CurrentLanguage;
        }

        private void OnEnable()
        {
        }

        private void Update()
        {
            // Picks up language changes made elsewhere, so the next switch starts from the real
            // current language, and shows it.
            UpdateCurrentIndexLanguage();
            UpdateUI();
        }

        public void SwitchLanguage(int index)
        {
            // Reads currentIndex, which the base class has already moved before raising the event,
            // so it equals index.
            LocalizationManager.Instance.ChangeCurrentLanguage((Languages)currentIndex);
        }

        void UpdateCurrentIndexLanguage()
        {
            if(currentIndex != (int)LocalizationManager.Instance.CurrentLanguage)
            {
                currentIndex = (int) LocalizationManager.Instance.CurrentLanguage;
            }
        }

        void UpdateUI()
        {
            if(changedText.text != _currentLanguageString)
                changedText.text = _currentLanguageString;
        }
    }
}
