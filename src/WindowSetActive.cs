/*
 * Toggles a plain GameObject window by key, without the window manager. openButton shows it, locks
 * player control and frees the cursor; Cancel hides it and restores locked control and a hidden
 * cursor.
 */
using UnityEngine;

namespace Solrovik
{
    public class WindowSetActive : MonoBehaviour
    {
        [Space(10)]
        public KeyCode openButton = KeyCode.M;
        public GameObject window;

        public bool IsOpen { get; private set; }

        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Starts from the window's active state in the scene, so a window that is active at
            // load needs Cancel first.
            IsOpen = window.activeSelf;
        }

        void Update()
        {
            if (IsOpen == false)
            {
                if (Input.GetKeyDown(openButton))
                {
                    NetPlayerSingleton<PlayerController>.Instance.IsControlLocked = true;
                    IsOpen = true;
                    window.SetActive(true);
                    Cursor.lockState = CursorLockMode.Confined;
                    Cursor.visible = true;
                }
            }
            else
            {
                if (Input.GetButtonDown("Cancel"))
                {
                    NetPlayerSingleton<PlayerController>.Instance.IsControlLocked = false;
                    IsOpen = false;
                    window.SetActive(false);
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
            }
        }
    }
}
