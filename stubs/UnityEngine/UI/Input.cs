// Stand-in for Unity's input devices and screen: nothing is pressed except the keys the console "key" command sends.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> downFrames = new Dictionary<KeyCode, int>();

        // Moved by the console "drag" command.
        public static Vector3 mousePosition { get; internal set; }

        public static float GetAxis(string axisName)
        {
            return 0;
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        // A typed key is down for the frame it arrives in and released in the next one.
        public static bool GetKeyDown(KeyCode key)
        {
            return downFrames.TryGetValue(key, out int frame) && frame == Time.frameCount;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return downFrames.TryGetValue(key, out int frame) && frame + 1 == Time.frameCount;
        }

        internal static void Press(KeyCode key)
        {
            downFrames[key] = Time.frameCount;
        }
    }

    public enum KeyCode
    {
        Return = 13,
        K = 107
    }

    public static class Screen
    {
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }
    }
}
