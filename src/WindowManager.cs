/*
 * Singleton that tracks which WindowController is open. Each frame it invokes an event with the
 * current window, and every subscribed controller sets its own window open only if it is that one,
 * so opening one window closes the rest. Start collects all controllers, subscribes them, and
 * makes the first default-flagged one both default and current. HasControl gates window input;
 * UnsubcribeAll clears it along with the subscriptions, and SubscribeAllAgain restores both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrovik
{
    public class WindowManager : Singleton<WindowManager>
    {
        public List<WindowController> windows { get; private set; } = new List<WindowController>();
        public WindowController currentOpenWindow { get; private set; }
        public WindowController defaultWindow { get; set; }
        public bool HasControl = false;
        private event Action<WindowController> WindowAction;

        void Start()
        {
            Initialize();
        }

        void Update()
        {
            WindowAction?.Invoke(currentOpenWindow);
        }

        private void Initialize()
        {
            WindowController[] roadWindows = FindObjectsOfType<WindowController>();
            HasControl = true;

            windows.Clear();
            foreach (var item in roadWindows)
            {
                windows.Add(item);
                WindowAction += item.Subscribe;
                if (defaultWindow == null)
                {
                    if (item.defaultWindow == true)
                    {
                        defaultWindow = item;
                        currentOpenWindow = item;
                        // The default controller is disabled, so its own key and close handling
                        // never run; its window opens only through this manager.
                        item.enabled = false;
                    }
                }
                else if (item.defaultWindow == true)
                {
                    // Later default-flagged controllers lose the flag and a message is logged.
                    item.defaultWindow = false;
                    Debug.Log(item.name + " || There are more then one Default Windows!");
                }
            }
        }

        public void UnsubcribeAll()
        {
            HasControl = false;
            foreach (var item in windows)
            {
                WindowAction -= item.Subscribe;
            }
            WindowAction = null;
        }

        public void SubscribeAllAgain()
        {
            HasControl = true;
            foreach (var item in windows)
            {
                WindowAction += item.Subscribe;
            }
        }

        public void OpenWindow(WindowController openingWindow)
        {
            if (currentOpenWindow != null)
            {
                currentOpenWindow.CloseWindow();
            }
            currentOpenWindow = openingWindow;
        }

        public void CloseWindow(WindowController closingWindow)
        {
            // The closing window is not checked: with a default set, the default becomes current
            // and the next frame's event shuts the closing window. Without a default, current
            // stays unchanged.
            if (defaultWindow != null)
            {
                defaultWindow.window.IsOpen = true;
                currentOpenWindow = defaultWindow;
            }
        }

        public WindowController GetOpenWindow()
        {
            foreach (var item in windows)
            {
                if (item.window.IsOpen == true)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
