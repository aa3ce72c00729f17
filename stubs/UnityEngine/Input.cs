// Stands in for UnityEngine.Input and KeyCode: state a run or a test sets through the setters below;
// what is pressed "this frame" clears after each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
    }

    public static class Input
    {
        static readonly bool[] s_Held = new bool[3], s_Down = new bool[3];
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static bool multiTouchEnabled { get; set; } = true;

        public static bool GetMouseButton(int button) => Valid(button) && s_Held[button];

        public static bool GetMouseButtonDown(int button) => Valid(button) && s_Down[button];

        public static bool GetKeyDown(KeyCode key) => s_KeysDown.Contains(key);

        static bool Valid(int button) => button >= 0 && button < 3;

        // ---- setters for runs and tests (not Unity members) ----

        /// <summary>Presses a mouse button (a finger) at mousePosition: down during the next frame, held until released.</summary>
        public static void PressMouseButton(int button)
        {
            if (!Valid(button)) return;
            s_Down[button] = true;
            s_Held[button] = true;
        }

        /// <summary>Releases a mouse button: no longer held.</summary>
        public static void ReleaseMouseButton(int button)
        {
            if (!Valid(button)) return;
            s_Held[button] = false;
        }

        /// <summary>Presses a key (KeyCode.Escape is the phone's Back): down during the next frame.</summary>
        public static void PressKey(KeyCode key) => s_KeysDown.Add(key);

        /// <summary>Releases a key. The game reads keys only as pressed this frame, so a release changes nothing it reads.</summary>
        public static void ReleaseKey(KeyCode key) { }

        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) s_Down[i] = false;
            s_KeysDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            for (int i = 0; i < 3; i++) s_Held[i] = false;
            mousePosition = new Vector3(0f, 0f, 0f);
            multiTouchEnabled = true;
        }
    }
}
