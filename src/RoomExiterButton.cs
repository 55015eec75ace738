/*
 * Wires the Button on the same object to leave the game. Inside a room it asks
 * NetworkMainController to leave, and its OnLeftRoom callback then loads the main menu; otherwise
 * it loads the preload scene directly. The listener is added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public sealed class RoomExiterButton : MonoBehaviour
    {
        private Button _exitToMainMenu;

        void Awake()
        {
            GetExitToMainMenuButton();
            SubscribeEvent();
        }

        private void OnDestroy()
        {
            UnsubscribeEvent();
        }

        private void GetExitToMainMenuButton()
        {
            _exitToMainMenu = GetComponent<Button>();
        }

        private void SubscribeEvent()
        {
            _exitToMainMenu.onClick.AddListener(OnExitToMainMenuClicked);
        }

        private void UnsubscribeEvent()
        {
            _exitToMainMenu.onClick.RemoveListener(OnExitToMainMenuClicked);
        }

        private void OnExitToMainMenuClicked()
        {
            // Leaving a room goes through Photon, so the scene change waits for the OnLeftRoom
            // callback instead of happening here.
            if (NetworkMainController.IsConnectedToRoom)
            {
                NetworkMainController.LeaveRoom();
            }
            else 
                Singleton<SceneLoadingManager>.Instance.LoadLevelAsync(SceneNames.Preload);
        }
    }
}
