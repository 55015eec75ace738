/*
 * Opens and closes the pause menu through IsOpen. A set does nothing when the value is unchanged
 * or the player is dead. OnOpen activates any inactive menu buttons and the interface, locks
 * player control and frees the cursor. It pauses the game only when not playing over the network.
 * OnClose undoes these steps in reverse order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class PauseMenuController : Singleton<PauseMenuController>, WindowEntity
    {
        public GameObject menuInterface;
        public List<Button> MenuButtons = new List<Button>(0);
        private bool _isOpen;
        
        //Components
        private MusicPlayer _musicPlayer;
        
        #region Properties

        #region Status

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                if (_isOpen == value)
                    return;

                // While the player is dead, the menu can neither open nor close, and _isOpen keeps
                // its value.
                if (!PlayerState.Instance.IsAlive)
                    return;

                // The flag is stored before the callback runs, so OnOpen and OnClose already see
                // the new state.
                _isOpen = value;
                if(_isOpen)
                    OnOpen();
                else
                    OnClose();
            }
        }

        #endregion
        
        #endregion

        #region Unity Methods
        
        /// <summary>
        /// Passing true lets the search also find a MusicPlayer on an inactive object.
        /// </summary>
        private void Awake() =>
            _musicPlayer = FindObjectOfType<MusicPlayer>(true);

        #endregion
        
        public void OnOpen()
        {
            if (MenuButtons.Count != 0)
            {
                MenuButtons.ForEach(button =>
                {
                    if (!button.IsActive())
                    {
                        button.gameObject.SetActive(true);
                    }
                });
            }

            NetPlayerSingleton<PlayerController>.Instance.IsControlLocked = true;
            if(!NetworkMainController.IsPlayingNet)
                GameManager.Instance.SetPauseState(true);
            
            menuInterface.SetActive(true);
            // Confined keeps the now visible cursor inside the game window.
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = true;
        }

        public void OnClose()
        {
            menuInterface.SetActive(false);
            // On close, the cursor state is handed to CursorController instead of being set here.
            CursorController.SetCursorState(false);
            
            if(!NetworkMainController.IsPlayingNet)
                GameManager.Instance.SetPauseState(false);
            
            NetPlayerSingleton<PlayerController>.Instance.IsControlLocked = false;
        }
    }
}
