/*
 * Compares decoded values with expected ones within a tolerance and reports each result through
 * IntegrationTest.Assert, with a message naming the field, both values and the tolerance.
 * Rotations and directions are turned into unit double arrays and compared by angle in degrees
 * using an atan2 form. Positions are compared by distance, and RandomPosition draws test positions
 * inside the encoder's bounds.
 */
using System;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
    // Checks shared by the first commit's encoding tests; each reports through IntegrationTest.Assert.
    public static class UnitTestHelper
    {
        public static void AssertFormat(bool condition, string format, params object[] args)
        {
            // Args are formatted only on failure; a passing check gets the raw format string.
            IntegrationTest.Assert(condition, condition ? format : string.Format(format, args));
        }

        public static void DecodeAssert(float expected, float actual, float tolerance, string name)
        {
            // The difference is taken in double after widening expected.
            IntegrationTest.Assert(Math.Abs((double)expected - actual) <= tolerance, Message(name, expected, actual, tolerance));
        }

        public static void DecodeAssert(Quaternion expected, Quaternion actual, float tolerance, string name)
        {
            var a = Normalized(expected.x, expected.y, expected.z, expected.w);
            var b = Normalized(actual.x, actual.y, actual.z, actual.w);
            // q and -q are the same rotation, so b is flipped when the dot product is negative.
            // For example, (0,0,0,1) against (0,0,0,-1) then gives 0 degrees instead of 360.
            if (Dot(a, b) < 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    b[i] = -b[i];
                }
            }
            // Twice the angle between the unit 4-vectors is the rotation between them.
            double angle = 2 * Angle(a, b);
            IntegrationTest.Assert(angle <= tolerance, Message(name, expected, actual, tolerance) + " angle " + angle);
        }

        public static void DecodeAssert(bool expected, bool actual, string name)
        {
            // Tolerance 0 is passed only to fill the message.
            IntegrationTest.Assert(expected == actual, Message(name, expected, actual, 0));
        }

        public static void DecodeDistance(Vector3 expected, Vector3 actual, float tolerance, string name)
        {
            float distance = Vector3.Distance(expected, actual);
            IntegrationTest.Assert(distance <= tolerance, Message(name, expected, actual, tolerance) + " distance " + distance);
        }

        // Computed in double: Unity's float Vector3.Angle reads 0 or >= 0.02 degrees for near vectors.
        public static void DecodeAngle(Vector3 expected, Vector3 actual, float tolerance, string name)
        {
            double angle = Angle(Normalized(expected.x, expected.y, expected.z), Normalized(actual.x, actual.y, actual.z));
            IntegrationTest.Assert(angle <= tolerance, Message(name, expected, actual, tolerance) + " angle " + angle);
        }

        public static Vector3 RandomPosition()
        {
            var helper = EncodingHelperManager.Instance;
            // Unity's float Random.Range includes both ends, so the bounds themselves can be
            // drawn.
            return new Vector3(UnityEngine.Random.Range(helper.MinX, helper.MaxX), UnityEngine.Random.Range(helper.MinY, helper.MaxY), UnityEngine.Random.Range(helper.MinZ, helper.MaxZ));
        }

        private static string Message(string name, object expected, object actual, float tolerance)
        {
            return string.Format("{0} not decoded: {1} != {2} (tolerance {3})", name, expected, actual, tolerance);
        }

        /// <summary>
        /// Divides the params array in place and returns it. A zero vector gives 0/0, so every
        /// component becomes NaN.
        /// </summary>
        private static double[] Normalized(params double[] v)
        {
            double length = Math.Sqrt(Dot(v, v));
            for (int i = 0; i < v.Length; i++)
            {
                v[i] /= length;
            }
            return v;
        }

        private static double Dot(double[] a, double[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
            {
                sum += a[i] * b[i];
            }
            return sum;
        }

        // Angle in degrees between unit vectors, as 2 atan2(|a - b|, |a + b|), which stays exact for near vectors.
        private static double Angle(double[] a, double[] b)
        {
            double diff = 0;
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
            {
                diff += (a[i] - b[i]) * (a[i] - b[i]);
                sum += (a[i] + b[i]) * (a[i] + b[i]);
            }
            // Traced: a = (1,0,0) and b = (0,1,0) give diff 2 and sum 2, atan2(√2, √2) is 45°, and
            // doubling gives 90°.
            return 2 * Math.Atan2(Math.Sqrt(diff), Math.Sqrt(sum)) * 180 / Math.PI;
        }
    }
}
