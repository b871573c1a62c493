// Stand-in for the Unity engine: one input state that the host sets, read by the legacy Input
// class and by the Input System devices (Keyboard, Mouse, Touchscreen).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, LeftShift = 304,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    internal static class InputState
    {
        static readonly HashSet<KeyCode> s_Now = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Before = new HashSet<KeyCode>();
        public static Vector2 MousePosition;

        public static void SetKey(KeyCode key, bool down) { if (down) s_Now.Add(key); else s_Now.Remove(key); }
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static bool Key(KeyCode key) => s_Now.Contains(key);
        public static bool KeyDown(KeyCode key) => s_Now.Contains(key) && !s_Before.Contains(key);
        public static bool KeyUp(KeyCode key) => !s_Now.Contains(key) && s_Before.Contains(key);

        public static void EndFrame()
        {
            s_Before.Clear();
            s_Before.UnionWith(s_Now);
        }

        public static void Reset() { s_Now.Clear(); s_Before.Clear(); MousePosition = Vector2.zero; }
    }

    public static class Input
    {
        public static Vector3 mousePosition => InputState.MousePosition;
        public static bool GetKey(KeyCode key) => InputState.Key(key);
        public static bool GetKeyDown(KeyCode key) => InputState.KeyDown(key);
        public static bool GetMouseButtonDown(int button) => InputState.KeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => InputState.Key(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => InputState.KeyUp(KeyCode.Mouse0 + button);
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key { None, Escape, G }

    namespace Controls
    {
        public class ButtonControl
        {
            readonly KeyCode m_Key;
            internal ButtonControl(KeyCode key) { m_Key = key; }
            public bool wasPressedThisFrame => InputState.KeyDown(m_Key);
        }

        public sealed class KeyControl : ButtonControl
        {
            internal KeyControl(KeyCode key) : base(key) { }
        }

        public sealed class TouchControl
        {
            public ButtonControl press { get; } = new ButtonControl(KeyCode.None);
        }
    }


    public sealed class Keyboard
    {
        /// <summary>The host's keyboard, always connected.</summary>
        public static Keyboard current { get; } = new Keyboard();
        public Controls.KeyControl escapeKey { get; } = new Controls.KeyControl(KeyCode.Escape);
    }

    public sealed class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Controls.ButtonControl leftButton { get; } = new Controls.ButtonControl(KeyCode.Mouse0);
    }

    public sealed class Touchscreen
    {
        /// <summary>This host has no touch screen.</summary>
        public static Touchscreen current => null;
        public Controls.TouchControl primaryTouch { get; } = new Controls.TouchControl();
    }
}
