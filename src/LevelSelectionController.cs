/*
 * Shows the icon and name of the character held in StatisticsManager.CharacterName. It polls every
 * frame but reloads only when the name changes. A null or empty name falls back to "Johnson". The
 * display is filled from _charactersList entries whose textName matches exactly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class LevelSelectionController : MonoBehaviour
    {
        [SerializeField] 
        private Image _characterIcon;

        [SerializeField] 
        private Text _characterName;

        [SerializeField] 
        private List<CharacterUI> _charactersList;
        
        private string _currentCharacter = "";
        
        private void Update() =>
            UpdateCharacterUI();
        
        private void UpdateCharacterUI()
        {
            string characterName = StatisticsManager.CharacterName;
            
            // Whitespace-only names also pass, because the first half is already true for them.
            // Only null or empty names reach the fallback.
            if (!String.IsNullOrEmpty(characterName) || !String.IsNullOrWhiteSpace(characterName))
            {
                if (_currentCharacter != characterName)
                {
                    LoadCharacterUI(characterName);
                    _currentCharacter = characterName;
                }
            }
            else
            {
                // The fallback branch does not compare with _currentCharacter, so it reloads on
                // every frame while no name is set.
                LoadCharacterUI("Johnson");
                _currentCharacter = "Johnson";
            }
        }

        private void LoadCharacterUI(string characterName)
        {
            if (_charactersList.Count <= 0)
            {
                Debug.LogWarning("CharactersUI not found!");
                return;
            }

            // Each matching entry overwrites the icon and name, so the last match wins. With no
            // match, the previous display stays unchanged.
            _charactersList.ForEach(character =>
            {
                if (character.textName == characterName)
                {
                    _characterIcon.sprite = character.image;
                    _characterName.text = characterName;
                }
            });
        }

        /// <summary>
        /// Inspector-editable pair of a character's sprite and the exact name used for lookup.
        /// </summary>
        [Serializable]
        public class CharacterUI
        {
            [SerializeField]
            private Sprite _image;
            
            [SerializeField]
            private string _textName;

            public Sprite image => _image;
            
            public string textName => _textName;
            
            public CharacterUI(Sprite image, string name)
            {
                _image = image;
                _textName = name;
            }
        }
    }
}
