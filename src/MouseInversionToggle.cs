/*
 * Binds a Toggle to the "Mouse_Y_Inversion" PlayerPrefs value, 1 for on and 0 for off. The
 * component disables itself when there is no Toggle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class MouseInversionToggle : MonoBehaviour
    {
        private Toggle _toggle;
        private void Awake()
        {
            if (!TryGetComponent(out _toggle))
            {
                enabled = false;
                return;
            }

            // A missing key reads as 0, so the toggle starts off. It is set before the listener is
            // added, so this read does not write back.
            _toggle.isOn = PlayerPrefs.GetInt("Mouse_Y_Inversion") == 1;
            
            _toggle.onValueChanged.AddListener(SetMouseInversion);
        }

        public void SetMouseInversion(bool state)
        {
            PlayerPrefs.SetInt("Mouse_Y_Inversion", state ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}
