// Stand-in for UnityEngine.Input, Touch, TouchPhase, KeyCode and Screen: values set by the start (host) or a test.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only two phases and two keys exist, unlike Unity, which also has Stationary, Ended and
    /// Canceled phases.
    /// </summary>
    public enum TouchPhase { Began, Moved }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        E = 101, Q = 113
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
        /// <summary>
        /// An unknown axis gives 0 here, while Unity throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static void SetMousePosition(Vector3 position) { s_Mouse = position; }
        public static void SetMouseButton(int button, bool held)
        {
            if (held && !s_Held[button]) s_Down[button] = true;
            if (!held && s_Held[button]) s_Up[button] = true;
            s_Held[button] = held;
        }
        public static void SetTouches(params Touch[] touches) { s_Touches = touches ?? new Touch[0]; }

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
