// Stand-in for UnityEngine.Input (Unity is absent): the keyboard and mouse state the host sets, a press counting as down in the next frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        R = 114,
    }

    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> s_keyDownFrames = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<int, int> s_mouseDownFrames = new Dictionary<int, int>();

        public static Vector3 mousePosition;

        /// <summary>Host side: the key goes down; GetKeyDown reads true during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            s_keyDownFrames[key] = Time.frameCount + 1;
        }

        /// <summary>Host side: the mouse button goes down at the position; GetMouseButtonDown reads true during the next frame.</summary>
        public static void PressMouseButton(int button, Vector3 position)
        {
            mousePosition = position;
            s_mouseDownFrames[button] = Time.frameCount + 1;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int frame;
            return s_keyDownFrames.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        public static bool GetMouseButtonDown(int button)
        {
            int frame;
            return s_mouseDownFrames.TryGetValue(button, out frame) && frame == Time.frameCount;
        }
    }
}
