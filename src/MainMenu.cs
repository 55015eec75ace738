/*
 * Prepares the main menu scene on load: time scale is set back to 1, saved data is checked and
 * loaded, and the cursor is shown and freed. ExitGame quits the application.
 */
using sdf;
using UnityEngine;

namespace Solrovik
{
    public class MainMenu : MonoBehaviour
    {
        private void Awake()
        {
            Time.timeScale = 1;
            DataSaver.CheckLoadSavedData();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        public void ExitGame()
        {
            Application.Quit();
        }
    }
}
