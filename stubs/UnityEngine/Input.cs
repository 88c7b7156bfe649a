// Stand-in for the Unity engine: input state that the host sets each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
        /// <summary>Screen pixels with the origin at the bottom left, as the engine reports it.</summary>
        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;
        /// <summary>Stand-in only: the touches of this frame.</summary>
        public static readonly List<Touch> touches = new List<Touch>();

        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return mouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return mouseUp[button]; }

        /// <summary>Stand-in only: a key goes down or up before the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed && held.Remove(key)) up.Add(key);
        }

        /// <summary>Stand-in only: a mouse button goes down or up before the next frame.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed && !mouseHeld[button]) mouseDown[button] = true;
            if (!pressed && mouseHeld[button]) mouseUp[button] = true;
            mouseHeld[button] = pressed;
        }

        /// <summary>
        /// Stand-in only: one finger goes down (Began), moves (Moved) or lifts (Ended) before the
        /// next frame, at screen pixels from the bottom left. As on a touch device, it also drives
        /// the pointer and the left button.
        /// </summary>
        public static void SetTouch(TouchPhase phase, Vector2 position)
        {
            touches.Clear();
            touches.Add(new Touch { fingerId = 0, position = position, phase = phase });
            mousePosition = new Vector3(position.x, position.y, 0f);
            if (phase != TouchPhase.Moved) SetMouseButton(0, phase == TouchPhase.Began);
        }

        /// <summary>Events last one frame; held state stays. A held finger is Stationary until it moves, a lifted one is gone.</summary>
        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            for (int i = 0; i < 3; i++) mouseDown[i] = mouseUp[i] = false;
            mouseScrollDelta = new Vector2(0f, 0f);
            touches.RemoveAll(t => t.phase == TouchPhase.Ended);
            for (int i = 0; i < touches.Count; i++) { Touch t = touches[i]; t.phase = TouchPhase.Stationary; touches[i] = t; }
        }
    }
}
