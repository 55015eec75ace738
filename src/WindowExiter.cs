/*
 * Leaves this window when exitKey (Escape by default) is pressed or Close is called. It
 * reactivates openedWindow, invokes onCloseEvent, then deactivates itself.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Solrovik
{
    public class WindowExiter : MonoBehaviour
    {
        [SerializeField]
        protected KeyCode exitKey = KeyCode.Escape;
        
        [SerializeField]
        protected GameObject openedWindow;  //Окно 

        [SerializeField]
        protected UnityEvent onCloseEvent;
        
        private void Update()
        {
            if(Input.GetKeyDown(exitKey))
            {
                Close();
            }
        }

        public void Close()
        {
            // onCloseEvent runs while both windows are still active.
            openedWindow.SetActive(true);
            onCloseEvent?.Invoke();
            gameObject.SetActive(false);
        }
    }
}
