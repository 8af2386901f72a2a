// Stand-in for UnityEngine.Input, Touch, TouchPhase, KeyCode and Screen: values set by the start (host) or a test.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        A = 97, D = 100, E = 101, Q = 113, S = 115, W = 119,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftShift = 304, LeftControl = 306, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        static Vector3 s_Mouse;
        static readonly bool[] s_Held = new bool[3], s_Down = new bool[3], s_Up = new bool[3];
        static Touch[] s_Touches = new Touch[0];
        static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition => s_Mouse;
        public static bool GetMouseButton(int button) => s_Held[button];
        public static bool GetMouseButtonDown(int button) => s_Down[button];
        public static bool GetMouseButtonUp(int button) => s_Up[button];
        public static int touchCount => s_Touches.Length;
        public static Touch GetTouch(int index) => s_Touches[index];
        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static void SetMousePosition(Vector3 position) { s_Mouse = position; }
        public static void SetMouseButton(int button, bool held)
        {
            if (held && !s_Held[button]) s_Down[button] = true;
            if (!held && s_Held[button]) s_Up[button] = true;
            s_Held[button] = held;
        }
        public static void SetTouches(params Touch[] touches) { s_Touches = touches ?? new Touch[0]; }
        public static void SetKey(KeyCode key, bool held) { if (held) s_Keys.Add(key); else s_Keys.Remove(key); }
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) s_Down[i] = s_Up[i] = false;
        }
        internal static void Clear()
        {
            EndFrame();
            for (int i = 0; i < 3; i++) s_Held[i] = false;
            s_Mouse = Vector3.zero; s_Touches = new Touch[0]; s_Keys.Clear(); s_Axes.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static void SetResolution(int _width, int _height, bool fullscreen) { width = _width; height = _height; }
    }
}
