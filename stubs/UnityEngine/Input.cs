// Stand-in for UnityEngine.Input: keys, buttons, axes and mouse buttons that the host sets by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<string> _held = new HashSet<string>();
        private static readonly HashSet<string> _down = new HashSet<string>();
        private static readonly HashSet<string> _up = new HashSet<string>();
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

        public static bool anyKey => _held.Count > 0;

        public static bool anyKeyDown => _down.Count > 0;

        /// <summary>The characters typed this frame.</summary>
        public static string inputString { get; private set; } = string.Empty;

        public static Vector3 mousePosition { get; set; }

        /// <summary>Presses or releases a key, button or mouse button (Mouse0…) by the name the game uses.</summary>
        public static void SetKey(string name, bool down)
        {
            if (down && _held.Add(name))
            {
                _down.Add(name);
                if (Enum.TryParse(name, out KeyCode key))
                    inputString += Typed(key);
            }
            else if (!down && _held.Remove(name))
            {
                _up.Add(name);
            }
        }

        public static void SetAxis(string name, float value) => _axes[name] = value;

        public static bool GetKey(KeyCode key) => _held.Contains(key.ToString());

        public static bool GetKeyDown(KeyCode key) => _down.Contains(key.ToString());

        public static bool GetKeyUp(KeyCode key) => _up.Contains(key.ToString());

        public static bool GetButton(string name) => _held.Contains(name);

        public static bool GetButtonDown(string name) => _down.Contains(name);

        public static bool GetButtonUp(string name) => _up.Contains(name);

        public static bool GetMouseButton(int button) => _held.Contains("Mouse" + button);

        public static bool GetMouseButtonDown(int button) => _down.Contains("Mouse" + button);

        public static bool GetMouseButtonUp(int button) => _up.Contains("Mouse" + button);

        public static float GetAxis(string name) => _axes.TryGetValue(name, out var value) ? value : 0f;

        public static float GetAxisRaw(string name) => GetAxis(name);

        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
            inputString = string.Empty;
        }

        internal static void Reset()
        {
            _held.Clear();
            _axes.Clear();
            EndFrame();
        }

        private static string Typed(KeyCode key)
        {
            if (key >= KeyCode.A && key <= KeyCode.Z || key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9 || key == KeyCode.Space)
                return ((char)key).ToString();
            return string.Empty;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }
}
