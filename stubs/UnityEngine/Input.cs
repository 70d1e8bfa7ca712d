// Stand-in for the Unity engine's Input: keys and axes set by the host (SetKey, SetAxis, ReleaseAll); edges per frame.
// Leaves out the mouse, touches, GetAxis with the input manager's smoothing and most key codes.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>Host: holds or releases a key from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld) held.Add(key);
            else held.Remove(key);
        }

        /// <summary>Host: sets an axis ("Horizontal", "Vertical", "DPADHorizontal", "DPADVertical", ...).</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        /// <summary>Host: releases every key and sets every axis to 0.</summary>
        public static void ReleaseAll()
        {
            held.Clear();
            axes.Clear();
        }

        internal static void NextFrame()
        {
            down.Clear();
            up.Clear();
            foreach (var k in held) if (!previous.Contains(k)) down.Add(k);
            foreach (var k in previous) if (!held.Contains(k)) up.Add(k);
            previous.Clear();
            previous.UnionWith(held);
        }

        internal static void Clear()
        {
            ReleaseAll();
            previous.Clear();
            down.Clear();
            up.Clear();
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
        JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14,
        JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
    }
}
