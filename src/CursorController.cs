/*
 * Static helpers that lock and hide the system cursor, or free and show it; the component flips
 * the current state once on waking.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik {
    public class CursorController : MonoBehaviour
    {
        public Image cursorImage;
        public Shader shader;

        private void Awake()
        {
            SwitchCursorState();
        }

        /// <summary>
        /// Any lock mode other than None becomes None. Visibility is flipped separately, so the two
        /// stay paired only if they matched before the call.
        /// </summary>
        public static void SwitchCursorState()
        {
            Cursor.lockState = Cursor.lockState == CursorLockMode.None
                ? CursorLockMode.Locked
                : CursorLockMode.None;
            Cursor.visible = !Cursor.visible;
        }
        public static void EnableCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        /// <summary>
        /// true frees and shows the cursor; false locks and hides it.
        /// </summary>
        public static void SetCursorState(bool enabled)
        {
            Cursor.lockState = enabled ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = enabled;
        }
    }
}
