// Stand-in for Unity's input devices and screen: the console's "key" line presses a key for a frame, its "axis" line
// holds an axis (or a button: "Mouse0" is the left mouse button) at a value until changed.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> downFrames = new Dictionary<KeyCode, int>();

        // Moved by the console "drag" command.
        public static Vector3 mousePosition { get; internal set; }

        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float value) ? value : 0;
        }

        public static bool GetButton(string buttonName)
        {
            return GetAxis(buttonName) != 0;
        }

        public static bool GetMouseButton(int button)
        {
            return GetButton("Mouse" + button);
        }

        internal static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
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
