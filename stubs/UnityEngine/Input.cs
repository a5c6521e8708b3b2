// Stand-in for Unity's UnityEngine.Input: keys, mouse buttons, pointer position and touches, fed by
// the host (PressKey, Tap, SetMousePosition). A press is down in the first frame that reads input
// after it and up in the frame after that; the frames are told apart by Time.frameCount.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        // One press of a key (mouse buttons are Mouse0..Mouse2): the frame it went down in, once a
        // frame has read input after the host fed it.
        class Press
        {
            public KeyCode key;
            public int downFrame = -1;
        }

        static readonly List<Press> _presses = new List<Press>();
        static Vector3 _mousePosition;

        // Host side: the key goes down in the next frame and up in the one after.
        public static void PressKey(KeyCode key)
        {
            _presses.Add(new Press { key = key });
        }

        // Host side: a tap at a screen position: a touch and a left click for one frame.
        public static void Tap(Vector2 screenPosition)
        {
            _mousePosition = screenPosition;
            PressKey(KeyCode.Mouse0);
        }

        public static void SetMousePosition(Vector3 position)
        {
            _mousePosition = position;
        }

        // Binds new presses to this frame and forgets those whose up frame has passed.
        static void Update()
        {
            int frame = Time.frameCount;
            for (int i = _presses.Count - 1; i >= 0; i--)
            {
                Press p = _presses[i];
                if (p.downFrame < 0) p.downFrame = frame;
                else if (frame > p.downFrame + 1) _presses.RemoveAt(i);
            }
        }

        static bool Any(KeyCode key, int frameOffset)
        {
            Update();
            int frame = Time.frameCount;
            foreach (Press p in _presses)
            {
                if (p.key == key && p.downFrame + frameOffset == frame) return true;
            }
            return false;
        }

        public static bool GetKey(KeyCode key) { return Any(key, 0); }
        public static bool GetKeyDown(KeyCode key) { return Any(key, 0); }
        public static bool GetKeyUp(KeyCode key) { return Any(key, 1); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static Vector3 mousePosition { get { return _mousePosition; } }

        // A tap is a touch for its down frame and its up frame, as a finger touches and lifts.
        public static int touchCount
        {
            get
            {
                Update();
                int count = 0;
                foreach (Press p in _presses) if (p.key == KeyCode.Mouse0) count++;
                return count;
            }
        }

        // Drops every press, for a clean start (EngineLoop.Reset).
        internal static void Reset()
        {
            _presses.Clear();
            _mousePosition = Vector3.zero;
        }
    }
}
