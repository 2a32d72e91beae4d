/*
 * Integration test that checks BitArrayIO's integer, float and bit-precision encoding against bit
 * strings built by hand. Write tests put each value into an ExpandableBitArray and compare the
 * array's bits, read in index order, with ToBin's most-significant-first string. Read tests set
 * the bits by mask and compare the value read back. Float tests quantise a value into a given
 * number of bits over a min..max range, then check the exact pattern at the ends and middle, or
 * the decode error. Start runs every check in order and then calls Pass.
 */
using UnityEngine;
using System.Text;
using Assets.Network;
using Assets.Network.BitUtils;
namespace UnitTest.BitUtils
{
    /// <summary>
    /// The runner limits the test to 2 seconds and runs it dynamically in the scene named Game;
    /// success is judged by its assertions.
    /// </summary>
    [IntegrationTest.TimeoutAttribute(2f)]
    [IntegrationTest.DynamicTestAttribute("Game")]
    [IntegrationTest.SucceedWithAssertions]
    public class BitArrayIOTest : MonoBehaviour
    {

        /// <summary>
        /// Covers zero, single low bits, the 127/128 edge where the top bit turns on, and 254/255
        /// near all ones.
        /// </summary>
        static readonly byte[] bytesToTest = new byte[]
        {
            0,
            1,
            2,
            3,
            7,
            127,
            128,
            157,
            254,
            255
        };
        /// <summary>
        /// Adds 256, the first bit of the high byte, and the signed extremes; -1 is all ones and
        /// -32768 is the top bit alone in two's complement.
        /// </summary>
        static readonly short[] shortsToTest = new short[]
        {
            0,
            1,
            2,
            3,
            7,
            127,
            128,
            157,
            254,
            255,
            256,
            32767,
            -1,
            -32768
        };
        /// <summary>
        /// Includes 32768 through 65535, which would be negative if read as a signed short, so sign
        /// handling is checked.
        /// </summary>
        static readonly ushort[] ushortsToTest = new ushort[]
        {
            0,
            1,
            2,
            3,
            7,
            127,
            128,
            157,
            254,
            255,
            256,
            32767,
            32768,
            65534,
            65535
        };
        static readonly int[] intToTest = new int[]
        {
            0,
            1,
            2,
            3,
            7,
            254,
            255,
            65534,
            65535,
            2147483646,
            2147483647,
            -1,
            -7,
            -2147483647,
        };
        /// <summary>
        /// Bit index 0 becomes the first character, so comparing with ToBin checks that index 0
        /// holds the most significant bit.
        /// </summary>
        static string BitArrayToString(ExpandableBitArray bitArray)
        {
            StringBuilder sb = new StringBuilder();
            foreach (bool value in bitArray)
            {
                sb.Append(value == false ? "0" : "1");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Recursively emits the len-1 higher bits of value &gt;&gt; 1, then appends the lowest
        /// bit, giving exactly len characters, most significant first. Example: ToBin(5, 4) becomes
        /// ToBin(2, 3) + "1", then ToBin(1, 2) + "01", then "0" + "101" = "0101". An arithmetic
        /// shift keeps negatives' sign bits, so ToBin(-1, 16) is sixteen ones.
        /// </summary>
        static string ToBin(int value, int len)
        {
            // At the base case the null operand turns into an empty string in the concatenation
            // with the char.
            return (len > 1 ? ToBin(value >> 1, len - 1) : null) + "01"[value & 1];
        }
        public void Start()
        {
            ByteWriteTest();
            ByteReadTest();
            ShortWriteTest();
            ShortReadTest();
            UShortWriteTest();
            UShortReadTest();
            IntWriteTest();
            IntReadTest();
            FloatPrecisionTest();
            GetIntBitPrecisionTest();
            IntegrationTest.Pass(gameObject);
        }

        /// <summary>
        /// Each row is {a, b, expected}; the expected counts agree with the bits needed for b - a +
        /// 1 values: 0..2 has 3 values, giving 2 bits, and -5..7 has 13 values, giving 4 bits.
        /// </summary>
        private void GetIntBitPrecisionTest()
        {
            int[][] data = new int[][] {
                new int[]{0, 1, 1},
                new int[]{0, 2, 2},
                new int[]{0, 3, 2},
                new int[]{-1, 0, 1},
                new int[]{-1, 1, 2},
                new int[]{-5, 7, 4},
            };
            int actual = 0;
            for (int i = 0; i < data.Length; i++)
            {
                actual = BitArrayIO.GetIntBitPrecision(data[i][0], data[i][1]);
                IntegrationTest.Assert(actual == data[i][2], string.Format("Expected [{0}] but get [{1}]", data[i][2], actual));
            }
        }

        void ByteWriteTest()
        {
            int offset = 0;
            foreach (var value in bytesToTest)
            {
                // Offset is reset because WriteByte advances it by ref; each value is written from
                // bit 0 into a new array.
                offset = 0;
                string str = ToBin(value, 8);
                // The array holds exactly 8 bits, so the string comparison covers the whole array.
                ExpandableBitArray bArr = new ExpandableBitArray(8);
                BitArrayIO.WriteByte(bArr, ref offset, value);
                IntegrationTest.Assert(
                    BitArrayToString(bArr) == str,
                    string.Format("Write byte {0} test. Expected {1}, but received {2}", value, str, BitArrayToString(bArr))
                );
            }
        }
        void ByteReadTest()
        {
            int offset = 0;
            foreach (var value in bytesToTest)
            {
                offset = 0;
                ExpandableBitArray bArr = new ExpandableBitArray(new bool[8]);
                for (int i = 0; i < 8; i++)
                {
                    // The mask 0x80 >> i selects bit 7 - i, so index 0 gets the most significant
                    // bit; 157 = 10011101 sets indices 0, 3, 4, 5 and 7.
                    bArr[i] = ((value & (0x80 >> i)) == (0x80 >> i));
                }
                byte actual = BitArrayIO.ReadByte(bArr, ref offset);
                IntegrationTest.Assert(
                    actual == value,
                    string.Format("Read byte {0} test. Expected {1}, but received {2}", value, ToBin(value, 8), ToBin(actual, 8))
                );
            }
        }

        void ShortWriteTest()
        {
            int offset = 0;
            string bin;
            ExpandableBitArray bArr;
            foreach (var value in shortsToTest)
            {
                offset = 0;
                // sizeof(short) * 8 is 16, so ToBin keeps the low 16 bits of the sign-extended
                // value.
                bin = ToBin(value, sizeof(short) * 8);
                bArr = new ExpandableBitArray(sizeof(short) * 8);
                BitArrayIO.WriteShort(bArr, ref offset, value);
                IntegrationTest.Assert(
                    BitArrayToString(bArr) == bin,
                    string.Format("Write short {0} test. Expected {1}, but received {2}", value, bin, BitArrayToString(bArr))
                );
            }
        }
        void ShortReadTest()
        {
            int offset = 0;
            foreach (var value in shortsToTest)
            {
                offset = 0;
                ExpandableBitArray bArr = new ExpandableBitArray(new bool[sizeof(short) * 8]);
                for (int i = 0; i < sizeof(short) * 8; i++)
                {
                    // A negative short is sign-extended to int, but the mask only tests the low 16
                    // bits; -32768 sets only index 0.
                    bArr[i] = ((value & (0x8000 >> i)) == (0x8000 >> i));
                }
                short actual = BitArrayIO.ReadShort(bArr, ref offset);
                IntegrationTest.Assert(
                    actual == value,
                    string.Format("Read short {0} test. Expected {1}[{2}], but received {3}[{4}]", value, value, ToBin(value, sizeof(short) * 8), actual, ToBin(actual, sizeof(short) * 8))
                );
            }
        }

        void UShortWriteTest()
        {
            int offset = 0;
            string bin;
            ExpandableBitArray bArr;

            foreach (var value in ushortsToTest)
            {
                offset = 0;
                // ushort uses sizeof(short) because both types are 2 bytes wide.
                bin = ToBin(value, sizeof(short) * 8);
                bArr = new ExpandableBitArray(sizeof(short) * 8);
                BitArrayIO.WriteUShort(bArr, ref offset, value);
                IntegrationTest.Assert(
                    BitArrayToString(bArr) == bin,
                    string.Format("Write ushort {0} test. Expected {1}, but received {2}", value, bin, BitArrayToString(bArr))
                );
            }
        }
        void UShortReadTest()
        {
            int offset = 0;
            foreach (var value in ushortsToTest)
            {
                offset = 0;
                ExpandableBitArray bArr = new ExpandableBitArray(new bool[sizeof(short) * 8]);
                for (int i = 0; i < sizeof(short) * 8; i++)
                {
                    bArr[i] = ((value & (0x8000 >> i)) == (0x8000 >> i));
                }
                ushort actual = BitArrayIO.ReadUShort(bArr, ref offset);
                IntegrationTest.Assert(
                    actual == value,
                    string.Format("Read ushort {0} test. Expected {1}[{2}], but received {3}[{4}]", value, value, ToBin(value, sizeof(short) * 8), actual, ToBin(actual, sizeof(short) * 8))
                );
            }
        }

        void IntWriteTest()
        {
            int offset = 0;
            string bin;
            ExpandableBitArray bArr;

            foreach (var value in intToTest)
            {
                offset = 0;
                bin = ToBin(value, sizeof(int) * 8);
                bArr = new ExpandableBitArray(sizeof(int) * 8);
                BitArrayIO.WriteInt(bArr, ref offset, value);
                IntegrationTest.Assert(
                    BitArrayToString(bArr) == bin,
                    string.Format("Write int {0} test. Expected {1}, but received {2}", value, bin, BitArrayToString(bArr))
                );
            }
        }
        void IntReadTest()
        {
            int offset = 0;
            foreach (var value in intToTest)
            {
                offset = 0;
                ExpandableBitArray bArr = new ExpandableBitArray(new bool[sizeof(int) * 8]);
                for (int i = 0; i < sizeof(int) * 8; i++)
                {
                    // 0x80000000 is a uint, so the & is done in long; the mask still covers only
                    // the low 32 bits, so a negative value's sign extension does not change which
                    // bits are set.
                    bArr[i] = ((value & (0x80000000 >> i)) == (0x80000000 >> i));
                }
                int actual = BitArrayIO.ReadInt(bArr, ref offset);
                IntegrationTest.Assert(
                    actual == value,
                    string.Format("Read int {0} test. Expected {1}[{2}], but received {3}[{4}]", value, value, ToBin(value, sizeof(int) * 8), actual, ToBin(actual, sizeof(int) * 8))
                );
            }
        }

        /// <summary>
        /// Each block writes one float into bitCount bits over min..max, resets offset to 0 and
        /// reads it back. The first four blocks check the written bits, and the rest check the
        /// decoded value.
        /// </summary>
        private void FloatPrecisionTest()
        {
            {
                int offset = 0;
                float min = -0.5f;
                int bitCount = 8;
                float max = 0.5f;
                float value = -0.5f;
                var bArr = new ExpandableBitArray(bitCount);
                BitArrayIO.WriteFloat(bArr, ref offset, value, bitCount, min, max);
                offset = 0;
                var actual = BitArrayIO.ReadFloat(bArr, ref offset, bitCount, min, max, isRoundNull: false);

                // The minimum of the range must encode as all zeros.
                IntegrationTest.Assert(BitArrayToString(bArr) == "00000000", "Float Floor Test");
            }
            {
                int offset = 0;
                float value = 0f;
                int bitCount = 16;
                float min = -10f;
                float max = 10f;
                var bArr = new ExpandableBitArray(bitCount);
                BitArrayIO.WriteFloat(bArr, ref offset, value, bitCount, min, max);
                offset = 0;
                var actual = BitArrayIO.ReadFloat(bArr, ref offset, bitCount, min, max, isRoundNull: false);

                // 0 over -10..10 in 16 bits is 10 / 20 * 65535 = 32767.5; the expected 1 followed
                // by fifteen 0s is 32768, so the half step must round up.
                IntegrationTest.Assert(BitArrayToString(bArr) == "1000000000000000", "Float Middle Test");
            }
            {
                int offset = 0;
                float value = 5f;
                int bitCount = 12;
                float min = -10f;
                float max = 5f;
                var bArr = new ExpandableBitArray(bitCount);
                BitArrayIO.WriteFloat(bArr, ref offset, value, bitCount, min, max);
                offset = 0;
                var actual = BitArrayIO.ReadFloat(bArr, ref offset, bitCount, min, max, isRoundNull: false);

                // The maximum of the range must encode as all ones.
                IntegrationTest.Assert(BitArrayToString(bArr) == "111111111111", "Float Top Test");
            }
            {
                int offset = 0;
                float value = 5f;
                int bitCount = 12;
                float min = -10f;
                float max = 5f;
                // Only 12 of the 16 bits are written; the four trailing zeros show that WriteFloat
                // touches only bitCount bits from the offset.
                var bArr = new ExpandableBitArray(bitCount + 4);
                BitArrayIO.WriteFloat(bArr, ref offset, value, bitCount, min, max);
                offset = 0;
                var actual = BitArrayIO.ReadFloat(bArr, ref offset, bitCount, min, max, isRoundNull: false);

                IntegrationTest.Assert(BitArrayToString(bArr) == "1111111111110000", "Float Top Test with 4 idle bits");
            }
            {
                int offset = 0;
                float value = 0.25f;
                int bitCount = 12;
                float min = -10f;
                float max = 5f;
                var bArr = new ExpandableBitArray(bitCount);
                BitArrayIO.WriteFloat(bArr, ref offset, value, bitCount, min, max);
                offset = 0;
                var actual = BitArrayIO.ReadFloat(bArr, ref offset, bitCount, min, max, isRoundNull: false);

                // With 12 bits over a range of 15, one step is 15 / 4095, about 0.0037, so a
                // correct round trip stays well inside 0.01.
                IntegrationTest.Assert(UnityEngine.Mathf.Abs(0.25f - actual) < 0.01f, "Float decode 0.01 percision");
            }
            {
                int offset = 0;
                float value = 0.299f;
                int bitCount = 8;
                float min = -0.5f;
                float max = 0.5f;
                var bArr = new ExpandableBitArray(bitCount);
                BitArrayIO.WriteFloat(bArr, ref offset, value, bitCount, min, max);
                offset = 0;
                var actual = BitArrayIO.ReadFloat(bArr, ref offset, bitCount, min, max, isRoundNull: false);

                // With 8 bits over a range of 1, one step is about 0.0039; the 0.04 tolerance
                // allows about ten steps.
                IntegrationTest.Assert(UnityEngine.Mathf.Abs(0.299f - actual) < 0.04f, "Float decode 8 bit percision");
            }
            {
                int offset = 0;
                float value = 50f;
                int bitCount = 8;
                float min = 0f;
                float max = 50f;
                var bArr = new ExpandableBitArray(bitCount);
                BitArrayIO.WriteFloat(bArr, ref offset, value, bitCount, min, max);
                offset = 0;
                var actual = BitArrayIO.ReadFloat(bArr, ref offset, bitCount, min, max, isRoundNull: false);

                // The range ends must decode back within 0.001 of 50 and 0.
                IntegrationTest.Assert(UnityEngine.Mathf.Abs(50f - actual) < 0.001f, "Decode maxValue");

            }
            {
                int offset = 0;
                float value = 0f;
                int bitCount = 8;
                float min = 0f;
                float max = 50f;
                var bArr = new ExpandableBitArray(bitCount);
                BitArrayIO.WriteFloat(bArr, ref offset, value, bitCount, min, max);
                offset = 0;
                var actual = BitArrayIO.ReadFloat(bArr, ref offset, bitCount, min, max, isRoundNull: false);

                IntegrationTest.Assert(UnityEngine.Mathf.Abs(0f - actual) < 0.001f, "Decode minValue");

            }
            {
                int offset = 0;
                float value = 1f;
                int bitCount = 1;
                float min = 0f;
                float max = 1f;
                var bArr = new ExpandableBitArray(bitCount);
                BitArrayIO.WriteFloat(bArr, ref offset, value, bitCount, min, max);
                offset = 0;
                var actual = BitArrayIO.ReadFloat(bArr, ref offset, bitCount, min, max, isRoundNull: false);

                // One bit over 0..1 gives two codes, and both 1 and 0 must round-trip exactly.
                IntegrationTest.Assert(actual == 1f, "Float with 1 bit precision True");

            }
            {
                int offset = 0;
                float value = 0f;
                int bitCount = 1;
                float min = 0f;
                float max = 1f;
                var bArr = new ExpandableBitArray(bitCount);
                BitArrayIO.WriteFloat(bArr, ref offset, value, bitCount, min, max);
                offset = 0;
                var actual = BitArrayIO.ReadFloat(bArr, ref offset, bitCount, min, max, isRoundNull: false);

                IntegrationTest.Assert(actual == 0f, "Float with 1 bit precision False");

            }
        }

    }
}
