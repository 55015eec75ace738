/*
 * Binds a WindowEntity on the same object to the WindowManager singleton. Update opens it on
 * openButton while the manager has control, and LateUpdate closes it on Cancel or, if allowed, on
 * the open button. Opening and closing go through the manager, which tracks the current window and
 * calls Subscribe on each controller every frame; Subscribe sets IsOpen true only for the current
 * window.
 */
using UnityEngine;

namespace Solrovik
{
    [RequireComponent(typeof(WindowEntity))]
    public class WindowController : MonoBehaviour
    {
        public bool defaultWindow = false;
        public bool singleOpeningWindow = false;
        public bool useOpenButtonToCloseWindow = false;
        public float openTimeDelay = 0.2f;
        public KeyCode openButton = KeyCode.M;
        public WindowEntity window;
        public float _openTime = 0;

        void Awake()
        {
            Initialize();
        }

        void Update()
        {
            // With singleOpeningWindow set, this window opens only while the default window is the
            // current one, or while no window is.
            if (!window.IsOpen && Singleton<WindowManager>.Instance.HasControl && Input.GetKeyDown(openButton))
            {
                if (!singleOpeningWindow || Singleton<WindowManager>.Instance.currentOpenWindow == null || Singleton<WindowManager>.Instance.currentOpenWindow.defaultWindow)
                {
                    OpenWindow();
                }
            }
        }

        private void LateUpdate()
        {
            if (window.IsOpen && Singleton<WindowManager>.Instance.HasControl)
            {
                // Counted in unscaled time, so a window opened with time stopped can be closed.
                _openTime += Time.unscaledDeltaTime;

                if (Input.GetButtonDown("Cancel")
                    || (useOpenButtonToCloseWindow && Input.GetKeyDown(openButton)))
                {
                    // A single-opening window needs only more than one frame's deltaTime of open
                    // time before it can close; other windows need more than openTimeDelay, 0.2
                    // seconds by default.
                    if (!singleOpeningWindow || _openTime > Time.deltaTime)
                    {
                        if (_openTime > openTimeDelay || singleOpeningWindow)
                        {
                            CloseWindow();
                        }
                    }
                }
            }
        }

        public void OpenWindow()
        {
            Singleton<WindowManager>.Instance.OpenWindow(this);
        }

        public void CloseWindow()
        {
            // Resetting here restarts the close delay for the next opening.
            _openTime = 0;
            Singleton<WindowManager>.Instance.CloseWindow(this);
        }

        public void Subscribe(WindowController window)
        {
            // Passing null, as when no window is current, closes this one.
            this.window.IsOpen = window == this;
        }

        private void Initialize()
        {
            window = GetComponent<WindowEntity>();
        }
    }
}
