// Stand-in for UnityEngine.Input, KeyCode, Touch and TouchPhase (Unity is not available here): the state of the
// device's mouse and keys. The device sets it (SetMousePosition, Press, Release, Scroll); the Down/Up flags and the
// scroll last until the end of the next frame (EndFrame, called by Engine.Step). There is no touch screen: no touches.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Delete = 127,
        LeftShift = 304,
        LeftControl = 306,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        private static readonly Touch[] _touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static int touchCount => _touches.Length;

        public static Touch GetTouch(int index) => _touches[index];

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);
        /// <summary>
        /// Only buttons 0 to 2 have a named KeyCode in this stub, unlike Unity, which names Mouse3
        /// to Mouse6; a higher button reports only if that raw code is pressed.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        #region Device

        public static void SetMousePosition(Vector2 position) => mousePosition = new Vector3(position.x, position.y, 0f);

        public static void Press(KeyCode key)
        {
            if (Held.Add(key))
            {
                Down.Add(key);
            }
        }

        public static void Release(KeyCode key)
        {
            if (Held.Remove(key))
            {
                Up.Add(key);
            }
        }

        public static void Scroll(float dy) => mouseScrollDelta += new Vector2(0f, dy);

        /// <summary>Forgets every key, button and the mouse position, as a new start of the program would.</summary>
        public static void Reset()
        {
            Held.Clear();
            EndFrame();
            mousePosition = Vector3.zero;
        }

        /// <summary>The end of a frame: this frame's presses, releases and scroll are over.</summary>
        internal static void EndFrame()
        {
            Down.Clear();
            Up.Clear();
            mouseScrollDelta = Vector2.zero;
        }

        #endregion
    }
}
