// Stand-in for UnityEngine.Input: keys pressed by the device stand-in (`key KEYCODE`) are down
// for one frame or held; one finger touched by the device stand-in (`touch X Y`, `touch up`); the
// mouse it moves and clicks (`mouse ...`), whose motion the Mouse X and Mouse Y axes give.
using UnityStandIn;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Slash, Semicolon, Quote, Period, Comma, LeftBracket, RightBracket, Minus, Equals, BackQuote, Backslash,
        Mouse0, Mouse1, Mouse2, JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
        public static bool GetKey(KeyCode key) { return Engine.keysHeld.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return Engine.keysUp.Contains(key) && !Engine.keysHeld.Contains(key); }
        public static bool GetKeyDown(string key) { return System.Enum.TryParse(key, true, out KeyCode k) && GetKeyDown(k); }
        public static bool GetKey(string key) { return System.Enum.TryParse(key, true, out KeyCode k) && GetKey(k); }
        public static bool GetMouseButtonDown(int button) { return buttons[button] && Engine.FrameCount == buttonFrames[button] + 1; }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonUp(int button) { return !buttons[button] && Engine.FrameCount == buttonFrames[button] + 1; }
        public static Vector3 mousePosition { get { return mouse; } }

        // Mouse X and Y: the pointer's motion of the last frame, at the input manager's 0.1 a pixel.
        public static float GetAxis(string name)
        {
            if (Engine.FrameCount != mouseFrame + 1)
                return 0f;
            return name == "Mouse X" ? mouseDelta.x * 0.1f : name == "Mouse Y" ? mouseDelta.y * 0.1f : 0f;
        }

        static readonly bool[] buttons = new bool[3];
        static readonly int[] buttonFrames = { -2, -2, -2 };
        static Vector3 mouse;
        static Vector3 mouseDelta;
        static int mouseFrame = -2;

        // Stand-in only: the mouse moves to a screen point, or a button goes down or up; the next
        // frame sees it.
        public static void SetMouse(Vector3 position)
        {
            mouseDelta = position - mouse;
            mouse = position;
            mouseFrame = Engine.FrameCount;
        }

        public static void SetMouseButton(int button, bool down)
        {
            buttons[button] = down;
            buttonFrames[button] = Engine.FrameCount;
        }
        public static int touchCount { get { return touching || Engine.FrameCount == touchFrame + 1 ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            Touch t = touch;
            if (Engine.FrameCount > touchFrame + 1)
                t.phase = TouchPhase.Stationary;
            return t;
        }

        static Touch touch;
        static bool touching;
        static int touchFrame = -2;

        // Stand-in only: the finger goes down on, moves to or (down false) leaves the screen; the
        // next frame sees it Began, Moved or Ended, later frames Stationary.
        public static void SetTouch(Vector2 position, bool down)
        {
            touch = new Touch { position = position, phase = !down ? TouchPhase.Ended : touching ? TouchPhase.Moved : TouchPhase.Began };
            touching = down;
            touchFrame = Engine.FrameCount;
        }
    }
}
