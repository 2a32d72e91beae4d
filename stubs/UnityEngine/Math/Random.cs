// Stand-in for UnityEngine.Random: one System.Random; int Range excludes max, float Range includes it.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Every draw comes from one shared System.Random; float values are k/2^24 for a whole k from 0
    /// to 2^24, so both 0 and 1 can come out.
    /// </summary>
    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return rng.Next(min, max);
            }
            return min == max ? min : min - rng.Next(0, min - max);
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * Value();
        }

        // A uniform unit quaternion (Shoemake's method).
        public static Quaternion rotation
        {
            get
            {
                double u1 = rng.NextDouble(), u2 = rng.NextDouble() * 2 * Math.PI, u3 = rng.NextDouble() * 2 * Math.PI;
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }

        public static Quaternion rotationUniform
        {
            get { return rotation; }
        }

        // A uniform point on the unit sphere, each component kept within [-1, 1].
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = rng.NextDouble() * 2 - 1, phi = rng.NextDouble() * 2 * Math.PI, r = Math.Sqrt(1 - z * z);
                return new Vector3(Unit(r * Math.Cos(phi)), Unit(r * Math.Sin(phi)), Unit(z));
            }
        }

        private static float Unit(double v)
        {
            return Mathf.Clamp((float)v, -1f, 1f);
        }

        // [0, 1] with both ends included.
        private static float Value()
        {
            return rng.Next(0x1000001) / (float)0x1000000;
        }
    }
}
