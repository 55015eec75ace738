/*
 * Lets the player rebind one action in a static key table. On enable, each row finds its parent's
 * position among its siblings and takes the action at that position in Keys. The hierarchy order
 * of the rows must therefore match the table's order. StartSelectKey shows a prompt and disables
 * the button. Update then turns the next key or mouse press into a KeyCode, and SetupKey stores
 * it, shows its label and re-enables the button after a short delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class KeySelection : MonoBehaviour
    {
        /// <summary>
        /// Static, so every KeySelection and any other reader share one set of bindings. SetupKey
        /// writes into it directly.
        /// </summary>
        public static Dictionary<string, KeyCode> Keys = new Dictionary<string, KeyCode>()
        {
            {"Fire1", KeyCode.Mouse0},
            {"Fire2", KeyCode.Mouse1},
            {"Main Weapon", KeyCode.Alpha1},
            {"Second Weapon", KeyCode.Alpha2},
            {"Grenade", KeyCode.G},
            {"Forward", KeyCode.W},
            {"Back", KeyCode.S},
            {"Left", KeyCode.A},
            {"Right", KeyCode.D},
            {"Jump", KeyCode.Space},
            {"Crouch", KeyCode.LeftControl},
            {"Sprint", KeyCode.LeftShift},
            {"Reload", KeyCode.R},
            {"Flashlight", KeyCode.F},
            {"Interact", KeyCode.E},
            {"Weapon Shop", KeyCode.Tab},
            {"Building Shop", KeyCode.M},
            {"Start Wave", KeyCode.T}
        };

        [SerializeField]
        private string _buttonNameInSettings = "Fire1";
        [Header("UI")] public Text text;
        public bool selecting { get; private set; }

        private void OnEnable()
        {
            for (int i = 0; i < transform.parent.parent.childCount; i++)
            {
                if (transform.parent == transform.parent.parent.GetChild(i))
                {
                    // ElementAt follows the dictionary's enumeration order, which matches
                    // insertion order here. For example, the third sibling row gets "Main Weapon".
                    // If the parent is not found, the serialized default name stays.
                    _buttonNameInSettings = Keys.ElementAt(i).Key;
                    break;
                }
            }
            // SetupKey rewrites the entry with its current value and clears selecting, so enabling
            // the row also ends any selection left unfinished.
            SetupKey(Keys[_buttonNameInSettings]);
        }

        private void Update()
        {
            if (selecting && Input.anyKeyDown)
            {
                var keyName = Input.inputString;
                // Mouse buttons and modifier keys type no text, so they are named explicitly. When
                // several go down in the same frame, the earlier check in this chain wins.
                if (Input.GetMouseButtonDown(0)) keyName = "Mouse0";
                else if (Input.GetMouseButtonDown(1)) keyName = "Mouse1";
                else if (Input.GetMouseButtonDown(2)) keyName = "Mouse2";
                else if (Input.GetKeyDown(KeyCode.LeftShift)) keyName = "LeftShift";
                else if (Input.GetKeyDown(KeyCode.LeftControl)) keyName = "LeftControl";
                else if (Input.GetKeyDown(KeyCode.RightShift)) keyName = "RightShift";
                else if (Input.GetKeyDown(KeyCode.RightControl)) keyName = "RightControl";

                // Typed letters are upper-cased to match KeyCode names, for example "w" becomes W,
                // a digit becomes its Alpha key and a space Space. Multi-word names are skipped
                // because "LEFTSHIFT" would not parse. Text that matches no KeyCode name (Tab, an
                // arrow key, which type nothing) gives the key that went down this frame.
                if (keyName != "LeftShift" && keyName != "LeftControl" && keyName != "RightShift" && keyName != "RightControl" &&
                    keyName != "Mouse0" && keyName != "Mouse1" && keyName != "Mouse2")
                    keyName = keyName == " " ? "Space" : keyName.Length == 1 && char.IsDigit(keyName[0]) ? "Alpha" + keyName : keyName.ToUpper();

                if (!Enum.TryParse(keyName, out KeyCode keyPressed))
                    keyPressed = ((KeyCode[]) Enum.GetValues(typeof(KeyCode))).First(Input.GetKeyDown);
                
                SetupKey(keyPressed);
            }
        }

        public void StartSelectKey()
        {
            text.text = "Нажмите любую клавишу...";
            selecting = true;
            // The button stays non-interactable while the row waits for a key.
            GetComponent<Button>().interactable = !selecting;
        }
        
        public void SetupKey(KeyCode pressedKey)
        {
            Keys[_buttonNameInSettings] = pressedKey;

            // Number-row keys are shown as their digit, so Alpha1 shows "1". Every other key shows
            // its KeyCode name.
            string[] oldKeys = {"Alpha1", "Alpha2", "Alpha3", "Alpha4", "Alpha5", "Alpha6", "Alpha7", "Alpha8", "Alpha9", "Alpha0"};
            string[] keys = {"1", "2", "3", "4", "5", "6", "7", "8", "9", "0"};

            var buttonText = pressedKey.ToString();

            for (int i = 0; i < oldKeys.Length; i++)
            {
                if (buttonText == oldKeys[i])
                {
                    buttonText = keys[i];
                    break;
                }
            }

            text.text = buttonText;
            selecting = false;
            // The button comes back only after 0.1 s, so the press that was just bound is not
            // taken as a new click on it.
            StartCoroutine(EnableButton());
        }

        IEnumerator EnableButton()
        {
            yield return new WaitForSeconds(0.1f);
            GetComponent<Button>().interactable = true;
        }
    }
}
