using UnityEngine;

namespace TelraRio.Character.Utils
{
    public static class Math
    {
        /// <summary>
        /// Direction angles in radians: r is the angle from the up axis (0..PI), theta the angle around it.
        /// </summary>
        public static void ToSpherical(Vector3 vector, out float r, out float theta)
        {
            float length = (float)System.Math.Sqrt((double)vector.x * vector.x + (double)vector.y * vector.y + (double)vector.z * vector.z);
            r = (float)System.Math.Acos(System.Math.Max(-1.0, System.Math.Min(1.0, vector.y / (double)length)));
            theta = (float)System.Math.Atan2(vector.z, vector.x);
        }

        public static void ToCartesian(float r, float theta, out Vector3 vector)
        {
            double sin = System.Math.Sin(r);
            vector = new Vector3((float)(sin * System.Math.Cos(theta)), (float)System.Math.Cos(r), (float)(sin * System.Math.Sin(theta)));
        }

        /// <summary>
        /// Maps value from inMin..inMax onto outMin..outMax, clamped to the output range.
        /// </summary>
        public static float NormalizeValueInRange(float inMin, float inMax, float outMin, float outMax, float value)
        {
            float t = Mathf.Clamp01((value - inMin) / (inMax - inMin));
            return outMin + (outMax - outMin) * t;
        }
    }
}
