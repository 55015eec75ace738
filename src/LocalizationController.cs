/*
 * Fills a legacy Text and/or TextMeshPro label on the same object with the word for ID from
 * LocalizationManager. It checks the manager's language each frame and rewrites the label when it
 * differs from the language last applied. UpdateTextLable changes the ID and rewrites the label at
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Solrovik {
    public class LocalizationController : MonoBehaviour
    {
        public int ID = 1;

        private Text _text;
        private TextMeshProUGUI _textMeshPro;
        /// <summary>
        /// The language last applied; it stays none until Initialize records the manager's current
        /// one.
        /// </summary>
        private Languages _currentLanguage = Languages.none;

        private void Start()
        {
            Initialize();
        }
        private void Initialize()
        {
            // Components are looked up only when not yet cached, so repeated calls do not search
            // again.
            if (!_text)
            {
                _text = GetComponent<Text>();
            }
            if (!_textMeshPro)
            {
                _textMeshPro = GetComponent<TextMeshProUGUI>();
            }

            SetActualText();
            _currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        }

        private void Update()
        {
            UpdateText();
        }

        private void UpdateText()
        {
            Languages newLanguage = LocalizationManager.Instance.CurrentLanguage;

            if (_currentLanguage != newLanguage)
            {
                SetActualText();
                _currentLanguage = newLanguage;
            }
        }

        /// <summary>
        /// Writes the word of the new ID to whichever label the object has, Text or TMP.
        /// </summary>
        public void UpdateTextLable(int newID)
        {
            // Covers calls made before Start. Only the legacy Text is checked, so an object with
            // just a TMP label reruns Initialize on every call and first writes the old ID's word.
            if (!_text)
            {
                Initialize();
            }

            ID = newID;
            SetActualText();
        }

        private void SetActualText()
        {
            // When both label types exist, both get the same word.
            if (_text != null)
                _text.text = LocalizationManager.Instance.GetWordByID(ID);
            if (_textMeshPro != null)
                _textMeshPro.text = LocalizationManager.Instance.GetWordByID(ID);
        }
    }
}
