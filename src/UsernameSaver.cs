/*
 * Fills the InputField on the same object with the stored username each time the object is
 * enabled, and reports finished edits through UsernameFieldValueChanged. Nothing here writes the
 * name back. The field is fetched in Awake, which throws if it is missing, and the listener
 * hookups in OnEnable and OnDisable rely on it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public sealed class UsernameSaver : MonoBehaviour
    {
        private InputField _usernameField;

        public event System.Action<string> UsernameFieldValueChanged;

        private void Awake()
        {
            GetInputField();
        }

        private void OnEnable()
        {
            SubscribeEvent();
            PresetPlayerNameToField();
        }

        void OnDisable()
        {
            UnsubscribeEvent();
        }

        private void GetInputField()
        {
            if (!TryGetComponent(out _usernameField))
            {
                throw new System.Exception("Input field for username is not found");
            }
        }

        private void SubscribeEvent()
        {
            // onEndEdit fires when editing finishes, not on every keystroke.
            _usernameField.onEndEdit.AddListener(OnUsernameChanged);
        }

        private void UnsubscribeEvent()
        {
            _usernameField.onEndEdit.RemoveListener(OnUsernameChanged);
        }

        private void PresetPlayerNameToField()
        {
            _usernameField.text = LocalUserData.Username;
        }
        private void OnUsernameChanged(string username)
        {
            UsernameFieldValueChanged?.Invoke(username);
        }
    }
}
