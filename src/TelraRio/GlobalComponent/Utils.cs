using System.Collections.Generic;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    public static class Utils
    {
        /// <summary>
        /// Clamps each rotation component to min..max.
        /// </summary>
        public static Quaternion Clamp(this Quaternion rotation, float min, float max)
        {
            rotation.x = Mathf.Clamp(rotation.x, min, max);
            rotation.y = Mathf.Clamp(rotation.y, min, max);
            rotation.z = Mathf.Clamp(rotation.z, min, max);
            rotation.w = Mathf.Clamp(rotation.w, min, max);
            return rotation;
        }

        /// <summary>
        /// Sets bit n of the mask for every n (0..63) given.
        /// </summary>
        public static ulong CreateMask(int[] bits)
        {
            ulong mask = 0;
            foreach (var bit in bits)
                mask |= 1UL << bit;
            return mask;
        }

        /// <summary>
        /// The set bits of the mask, lowest first.
        /// </summary>
        public static int[] ReadMask(ulong mask)
        {
            var bits = new List<int>();
            for (var bit = 0; bit < 64; bit++)
            {
                if ((mask & (1UL << bit)) != 0)
                    bits.Add(bit);
            }
            return bits.ToArray();
        }

        public static float MillisecondsToSecond(long milliseconds)
        {
            return milliseconds / 1000f;
        }

        public static double SecondToMilliseconds(float seconds)
        {
            return seconds * 1000.0;
        }
    }
}
