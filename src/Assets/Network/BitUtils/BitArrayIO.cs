/*
 * Packs values bit by bit into an ExpandableBitArray, and unpacks them, at a position the caller
 * holds and passes by ref. Each Write advances the offset by exactly the bits it wrote. A reader
 * must therefore call the matching Read, with the same bit counts, ranges, axis flags and lengths,
 * in the same order, or every later field shifts. Bits go most significant first. Ints, floats,
 * vectors, Euler angles, directions, enum indexes and fixed-width strings are quantized into a
 * chosen number of bits over a range. Range and argument checks throw BitDataException.
 */
using Network.BitUtils;
using System;
using System.Text;
using UnityEngine;

namespace Assets.Network.BitUtils
{
    public class BitArrayIO
    {
        /// <summary>
        /// Each of the four masks below is the top bit of its type; shifting a value left by i and
        /// testing this mask reads bit (width-1-i), which gives the high-bit-first order.
        /// </summary>
        public const int BitInByte = 8;
        public const ulong LongRightBit = 0x8000000000000000;
        public const uint IntRightBit = 0x80000000;
        public const ushort ShortRightBit = 0x8000;
        public const byte ByteRightBit = 0x80;

        private const string MinMaxExceptionMessage = "Min is greater than max {0}<{1}";
        private const string BoundsExceptionMessage = "Data is out of bounds {0}<{1}<{2}";

        private const float QuaternionMin = 0;
        private const float QuaternionMax = 360;

        #region Support
        /// <summary>
        /// Returns one '1' or '0' character per bit, starting at offset. With the default maxLength
        /// of 0 the loop never runs and the result is an empty string.
        /// </summary>
        public static string BitArrayToString(ExpandableBitArray bitArray, int offset = 0, int maxLength = 0)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < maxLength; i++)
            {
                sb.Append(bitArray[offset + i] ? "1" : "0");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Counts set bits in parallel: it sums bit pairs, then nibbles, then bytes, and the
        /// multiply adds all byte counts into the top byte, which the shift by 56 extracts.
        /// Example: 7 becomes 6 after the first step, 3 after the second, and 3 is returned.
        /// </summary>
        public static int NumberOfSetBits(long i)
        {
            i = i - ((i >> 1) & 0x5555555555555555);
            i = (i & 0x3333333333333333) + ((i >> 2) & 0x3333333333333333);
            return (int)((((i + (i >> 4)) & 0xF0F0F0F0F0F0F0F) * 0x101010101010101) >> 56);
        }

        /// <summary>
        /// These helpers treat ranges as inclusive: min equal to max passes, and a value equal to
        /// either bound passes.
        /// </summary>
        private static void CheckMinMax(float min, float max)
        {
            if (min > max) throw new BitDataException(String.Format(MinMaxExceptionMessage, min, max));
        }

        private static void CheckMinMax(int min, int max)
        {
            if (min > max) throw new BitDataException(String.Format(MinMaxExceptionMessage, min, max));
        }

        private static void CheckBounds(float value, float min, float max)
        {
            if (value > max || value < min) throw new BitDataException(String.Format(BoundsExceptionMessage, min, value, max));
        }

        private static void CheckBounds(int value, int min, int max)
        {
            if (value > max || value < min) throw new BitDataException(String.Format(BoundsExceptionMessage, min, value, max));
        }

        private static void CheckMax(int value, int max)
        {
            if (value > max) throw new BitDataException(String.Format("{0} must be less or equal than {1}", value, max));
        }
        #endregion

        #region GetPrecision

        /// <summary>
        /// Get number of bits required to this precision
        /// </summary>
        /// <param name="requiredPrecision">Precision, fe 0.001f</param>
        /// <param name="min">Value range start</param>
        /// <param name="max">Value range end</param>
        public static int GetFloatBitPrecision(float requiredPrecision, float min, float max)
        {
            // Bits are the base-2 logarithm of the number of precision steps in the range, rounded
            // up. Example: 0..360 at 0.1 gives 3600 steps, log2 about 11.81, so 12 bits.
            CheckMinMax(min, max);
            float chunksEncoded = (max - min) / requiredPrecision;
            float log2Chunks = Mathf.Log(chunksEncoded, 2f);
            return Mathf.CeilToInt(log2Chunks);
        }

        /// <summary>
        /// Get returning precision for specifed bit count
        /// </summary>
        /// <param name="precision">Precision bits</param>
        /// <param name="min">Value range start</param>
        /// <param name="max">Value range end</param>
        public static float GetFloatBitPrecision(int precision, float min, float max)
        {
            // Gives the step that a bit count yields, which is the range divided by the 2^bits-1
            // gaps. Example: 12 bits over 0..360 give 360/4095, about 0.088. An int literal for
            // the first argument selects this overload, not the float one.
            return Math.Abs(max - min) / ((1L << precision) - 1);
        }

        /// <summary>
        /// Get precision for int value
        /// </summary>
        /// <param name="min">min value included</param>
        /// <param name="max">max value included</param>
        public static int GetIntBitPrecision(int min, int max)
        {
            CheckMinMax(min, max);
            // The count is taken in long so that int.MinValue..int.MaxValue does not overflow.
            // Ranges holding more than 2^31 values are rejected next.
            long valuesCount = (long)max - min + 1;

            if (valuesCount > int.MaxValue + 1L) throw new BitDataException("To big range");

            // Finds the smallest i with 2^i at least the value count. Example: 0..4 is 5 values,
            // so i is 3. A single value needs 0 bits.
            int i = -1;
            do
            {
                i++;
            } while (valuesCount > 1L << i);
            return i;
        }

        /// <summary>
        /// Get precision for value
        /// </summary>
        /// <param name="valuesCount">max value included</param>
        public static int GetIntBitPrecision(int valuesCount)
        {
            // Covers 0..valuesCount inclusive, which is valuesCount+1 values. 255 gives 8 bits,
            // but 256 gives 9.
            return GetIntBitPrecision(0, valuesCount);
        }
        #endregion

        #region Encode
        public static void WriteByte(ExpandableBitArray src, ref int offset, byte value)
        {
            // Writes the 8 bits high first and moves offset past them.
            for (int i = 0; i < BitInByte; i++) src[offset++] = ((value << i & ByteRightBit) == ByteRightBit);
        }

        /// <summary>
        /// Reads from offset+j without moving the offset, then advances it by 8 at the end; this is
        /// the inverse of WriteByte.
        /// </summary>
        public static byte ReadByte(ExpandableBitArray src, ref int offset)
        {
            byte value = 0;
            for (int j = 0; j < BitInByte; j++)
            {
                value += (byte)(src[offset + j] ? (ByteRightBit >> j) : 0);
            }

            offset += BitInByte;

            return value;
        }

        public static void WriteShort(ExpandableBitArray src, ref int offset, short value)
        {
            // The value is widened to int before shifting, but only bit 15-i is masked, so the
            // 16-bit two's-complement pattern is written.
            for (int i = 0; i < sizeof(short) * BitInByte; i++)
                src[offset++] = ((value << i & ShortRightBit) == ShortRightBit);
        }

        public static short ReadShort(ExpandableBitArray src, ref int offset)
        {
            short value = 0;
            for (int j = 0; j < sizeof(short) * BitInByte; j++)
            {
                // In an unchecked context the top bit casts to short as -32768, so a set high bit
                // restores the sign of negative values.
                value += (short)(src[offset + j] ? (ShortRightBit >> j) : 0);
            }

            offset += sizeof(short) * BitInByte;

            return value;
        }

        public static void WriteUShort(ExpandableBitArray src, ref int offset, ushort value)
        {
            // Indexes from offset+i and adds 16 afterwards, which leaves the same offset as
            // WriteShort's per-bit increment.
            for (int i = 0; i < sizeof(ushort) * BitInByte; i++)
                src[offset + i] = ((value << i & ShortRightBit) == ShortRightBit);
            offset += sizeof(ushort) * BitInByte;
        }

        public static ushort ReadUShort(ExpandableBitArray src, ref int offset)
        {
            ushort value = 0;
            for (int j = 0; j < sizeof(ushort) * BitInByte; j++)
            {
                value += (ushort)(src[offset + j] ? (ShortRightBit >> j) : 0);
            }

            offset += sizeof(ushort) * BitInByte;

            return value;
        }

        public static int ReadInt(ExpandableBitArray src, ref int offset)
        {
            int value = 0;
            for (int j = 0; j < sizeof(int) * BitInByte; j++)
            {
                // The top mask cast to int is int.MinValue in an unchecked context, so bit 31
                // carries the sign.
                value += src[offset + j] ? (int)(IntRightBit >> j) : 0;
            }

            offset += sizeof(int) * BitInByte;

            return value;
        }

        public static uint ReadUInt(ExpandableBitArray src, ref int offset)
        {
            uint value = 0;
            for (int j = 0; j < sizeof(uint) * BitInByte; j++)
            {
                value += src[offset + j] ? (IntRightBit >> (j % 32)) : 0;
            }

            offset += sizeof(uint) * BitInByte;

            return value;
        }

        public static void WriteInt(ExpandableBitArray src, ref int offset, int value)
        {
            // Writes the 32-bit pattern high first, including the sign bit of negative values.
            for (int i = 0; i < sizeof(int) * BitInByte; i++)
                src[offset + i] = (IntRightBit == (value << i & IntRightBit));
            offset += sizeof(int) * BitInByte;
        }

        public static void WriteUInt(ExpandableBitArray src, ref int offset, uint value)
        {
            // sizeof(int) and sizeof(uint) are both 4, so the loop covers all 32 bits.
            for (int i = 0; i < sizeof(int) * BitInByte; i++)
                src[offset + i] = (IntRightBit == (value << i & IntRightBit));
            offset += sizeof(uint) * BitInByte;
        }

        /// <summary>
        /// Write int value with defined precision range
        /// </summary>
        public static void WriteInt(ExpandableBitArray src, ref int offset, int value, int precisionBits, int minValue, int maxValue)
        {
            // Quantizes the same way as WriteFloat: the step is range/(2^bits-1), and the stored
            // code is the rounded count of steps above minValue. Example: 7 in 0..10 with 4 bits
            // has a step of about 0.667, so the code is 10, and the range ReadInt turns 10*0.667
            // back into 7.
            if (precisionBits <= 0) throw new BitDataException("Percision bits should be > 0");

            // minValue must not exceed maxValue, and value must lie inside them, or
            // BitDataException is thrown before anything is written.
            CheckMinMax(minValue, maxValue);
            CheckBounds(value, minValue, maxValue);

            int valueRange = maxValue - minValue;
            float maxPrecisionScale = (1L << precisionBits) - 1;
            float precisionScale = valueRange / maxPrecisionScale;

            int valueWithoutMin = value - minValue;

            long encoded = Mathf.RoundToInt(valueWithoutMin / precisionScale);
            EncodeLong(src, ref offset, encoded, precisionBits);
        }

        /// <summary>
        /// Write int value with minimum precision to be able to encode all <BR></BR>
        /// valueCount values
        /// </summary>
        public static void WriteInt(ExpandableBitArray src, ref int offset, int value, int minValue, int valueCount)
        {
            // The range is minValue..minValue+valueCount, one more value than valueCount, so the
            // bits cover valueCount + 1 values. Example: valueCount 4 gives 3 bits for 5 values.
            WriteInt(src, ref offset, value,
                     GetIntBitPrecision(valueCount), minValue, minValue + valueCount);
        }

        /// <summary>
        /// Write int with fixed precision bits from 0 to (1 << precision)
        /// </summary>
        /// <param name="precisionBits">Precision bits 0 to 31</param>
        public static void WriteInt(ExpandableBitArray src, ref int offset, int value, int precisionBits)
        {
            // The cap of 31 keeps the int shift in the bound check below from overflowing.
            CheckMax(precisionBits, 31);
            if (precisionBits <= 0) throw new BitDataException("Percision bits should be > 0");
            // Only 0..2^bits-1 is accepted, so negative values throw; 3 bits allow 0..7.
            CheckBounds(value, 0, (1 << (precisionBits)) - 1);
            // An identity mapping: the value is stored as-is, bit for bit, since a float scale
            // would drop the low bits of values above 2^24.
            EncodeLong(src, ref offset, value, precisionBits);
        }

        /// <summary>
        /// Read int value with defined precision range and round it
        /// </summary>
        public static int ReadInt(ExpandableBitArray src, ref int offset, int precisionBits, int minValue, int maxValue)
        {
            // Dequantizes through ReadFloat and rounds to the nearest int. The bits and range must
            // match those the writer used.
            return Mathf.RoundToInt(ReadFloat(src, ref offset, precisionBits, minValue, maxValue));
        }

        /// <summary>
        /// Read int value with fixed precision bits from 0 to (1 << precision)
        /// </summary>
        /// <param name="precisionBits">Precision bits 0 to 31</param>
        public static int ReadInt(ExpandableBitArray src, ref int offset, int precisionBits)
        {
            CheckMax(precisionBits, 31);
            // Bit for bit, high bit first as EncodeLong writes it; a float would drop the low bits
            // of values above 2^24.
            int value = 0;
            // Zero bits read nothing and return 0 without moving the offset.
            for (int i = precisionBits; i-- > 0;) value |= src[offset++] ? 1 << i : 0;
            return value;
        }

        /// <summary>
        /// Pairs with the WriteInt overload that takes minValue and valueCount. It uses the same
        /// bit count and the range minValue..minValue+valueCount.
        /// </summary>
        public static int ReadInt(ExpandableBitArray src, ref int offset, int minValue, int valueCount)
        {
            return Mathf.RoundToInt(ReadFloat(src, ref offset,
                GetIntBitPrecision(valueCount), minValue, minValue + valueCount));
        }

        public static void WriteBool(ExpandableBitArray src, ref int offset, bool value)
        {
            // One bit, with no range or precision.
            src[offset++] = value;
        }

        public static bool ReadBool(ExpandableBitArray src, ref int offset)
        {
            return src[offset++];
        }

        /// <summary>
        /// Encodes value as the rounded number of range/(2^bits-1) steps above minValue. Example:
        /// 90 in 0..360 with 8 bits has a step of 360/255, about 1.412, so 63.75 rounds to code 64,
        /// which decodes to about 90.35.
        /// </summary>
        public static void WriteFloat(ExpandableBitArray src, ref int offset, float value,
                            int precisionBits, float minValue, float maxValue)
        {
            if (precisionBits <= 0) throw new BitDataException("Percision bits should be > 0");

            CheckMinMax(minValue, maxValue);
            // Out-of-range values throw instead of being clamped; the quaternion and direction
            // writers bring angles into 0..360 before they call this.
            CheckBounds(value, minValue, maxValue);

            float valueRange = maxValue - minValue;
            float maxPrecisionScale = (1L << precisionBits) - 1;
            float precisionScale = valueRange / maxPrecisionScale;

            float valueWithoutMin = value - minValue;

            long encoded = Mathf.RoundToInt(valueWithoutMin / precisionScale);
            EncodeLong(src, ref offset, encoded, precisionBits);
        }

        /// <summary>
        /// Shifting left by 64-bits moves bit (bits-1) of the code to bit 63, where long.MinValue
        /// masks it, so only the low precisionBits bits are written, high first. Example: code 5
        /// with 3 bits writes 1, 0, 1.
        /// </summary>
        private static void EncodeLong(ExpandableBitArray src, ref int offset, long encoded, int precisionBits)
        {
            for (int i = 64 - precisionBits; i < 64; i++)
                src[offset++] = ((encoded << i & long.MinValue) == long.MinValue);
        }

        public static float ReadFloat(ExpandableBitArray src, ref int offset, int precisionBits,
                            float minValue, float maxValue, bool isRoundNull = false)
        {
            long decoded = 0;

            // Rebuilds the code high bit first, in the order EncodeLong writes it.
            for (int i = precisionBits; i-- > 0;)
            {
                decoded += src[offset++] ? (1 << (i % 32)) : 0;
            }

            // The absolute range and the smaller bound as base keep the result between the two
            // bounds in whichever order they are given.
            float valueRange = Mathf.Abs(maxValue - minValue);
            float maxPrecisionScale = (1L << precisionBits) - 1;
            float precisionScale = valueRange / maxPrecisionScale;

            float valueWithoutMin = decoded * precisionScale;

            float result = valueWithoutMin + Mathf.Min(minValue, maxValue);

            // When requested, near-zero results snap to exactly 0 through RoundNull.
            if (isRoundNull)
            {
                result = RoundNull(result, minValue, maxValue, precisionBits);
            }

            return result;
        }

        /// <summary>
        /// Writes one float per axis whose flag is set, in X, Y, Z order. Unset axes take no bits,
        /// so the reader must pass the same flags.
        /// </summary>
        public static void WriteVector3(ExpandableBitArray src, ref int offset, Vector3 value,
            int precisionBitsPerAxis, float minValue, float maxValue, EncodeAngleAxis encodeAxis = EncodeAngleAxis.XYZ)
        {
            if ((encodeAxis & EncodeAngleAxis.X) != 0)
                WriteFloat(src, ref offset, value.x, precisionBitsPerAxis, minValue, maxValue);
            if ((encodeAxis & EncodeAngleAxis.Y) != 0)
                WriteFloat(src, ref offset, value.y, precisionBitsPerAxis, minValue, maxValue);
            if ((encodeAxis & EncodeAngleAxis.Z) != 0)
                WriteFloat(src, ref offset, value.z, precisionBitsPerAxis, minValue, maxValue);
        }

        public static Vector3 ReadVector3(ExpandableBitArray src, ref int offset, int precisionBitsPerAxis,
                float minValue, float maxValue, EncodeAngleAxis encodeAxis = EncodeAngleAxis.XYZ, bool isRoundNull = false)
        {
            // C# evaluates constructor arguments left to right, so the reads consume X, then Y,
            // then Z. Skipped axes come back as 0.
            return new Vector3(
                (encodeAxis & EncodeAngleAxis.X) == 0 ? 0 : ReadFloat(src, ref offset, precisionBitsPerAxis, minValue, maxValue, isRoundNull),
                (encodeAxis & EncodeAngleAxis.Y) == 0 ? 0 : ReadFloat(src, ref offset, precisionBitsPerAxis, minValue, maxValue, isRoundNull),
                (encodeAxis & EncodeAngleAxis.Z) == 0 ? 0 : ReadFloat(src, ref offset, precisionBitsPerAxis, minValue, maxValue, isRoundNull)
                );
        }

        public static Vector2 ReadVector2(ExpandableBitArray src, ref int offset, int precisionBitsPerAxis,
                            float minValue, float maxValue, EncodeAngleAxis encodeAxis = EncodeAngleAxis.XY, bool isRoundNull = false)
        {
            // Same layout as ReadVector3 without Z; it pairs with WriteVector2.
            return new Vector2(
                (encodeAxis & EncodeAngleAxis.X) == 0 ? 0 : ReadFloat(src, ref offset, precisionBitsPerAxis, minValue, maxValue, isRoundNull),
                (encodeAxis & EncodeAngleAxis.Y) == 0 ? 0 : ReadFloat(src, ref offset, precisionBitsPerAxis, minValue, maxValue, isRoundNull)
                );
        }

        public static void WriteVector2(ExpandableBitArray src, ref int offset, Vector2 value,
            int precisionBitsPerAxis, float minValue, float maxValue, EncodeAngleAxis encodeAxis = EncodeAngleAxis.XY)
        {
            if ((encodeAxis & EncodeAngleAxis.X) != 0)
                WriteFloat(src, ref offset, value.x, precisionBitsPerAxis, minValue, maxValue);
            if ((encodeAxis & EncodeAngleAxis.Y) != 0)
                WriteFloat(src, ref offset, value.y, precisionBitsPerAxis, minValue, maxValue);
        }

        /// <summary>
        /// Converts the degree step to bits through the float overload over 0..360. The writer must
        /// use the same precision for the bit counts to match.
        /// </summary>
        public static Quaternion ReadQuaternionWithAngle(ExpandableBitArray src, ref int offset, float precisionPerAxis,
            EncodeAngleAxis encodeAxis = EncodeAngleAxis.XYZ)
        {
            return ReadQuaternionWithBits(src, ref offset, GetFloatBitPrecision(precisionPerAxis, QuaternionMin, QuaternionMax), encodeAxis);
        }

        /// <summary>
        /// Reads Euler angles in degrees, each quantized over 0..360, and rebuilds the rotation
        /// with Quaternion.Euler.
        /// </summary>
        public static Quaternion ReadQuaternionWithBits(ExpandableBitArray src, ref int offset, int precisionBitsPerAxis,
            EncodeAngleAxis encodeAxis = EncodeAngleAxis.XYZ)
        {
            float x = (encodeAxis & EncodeAngleAxis.X) == 0 ? 0 : ReadFloat(src, ref offset, precisionBitsPerAxis, QuaternionMin, QuaternionMax);
            float y = (encodeAxis & EncodeAngleAxis.Y) == 0 ? 0 : ReadFloat(src, ref offset, precisionBitsPerAxis, QuaternionMin, QuaternionMax);
            float z = (encodeAxis & EncodeAngleAxis.Z) == 0 ? 0 : ReadFloat(src, ref offset, precisionBitsPerAxis, QuaternionMin, QuaternionMax);

            return Quaternion.Euler(new Vector3(x, y, z));
        }

        public static void WriteQuaternionWithAngle(ExpandableBitArray src, ref int offset, Quaternion rotation, float degreePrecisionPerAxis,
            EncodeAngleAxis encodeAxis = EncodeAngleAxis.XYZ)
        {
            WriteQuaternionWithBits(src, ref offset, rotation, GetFloatBitPrecision(degreePrecisionPerAxis, QuaternionMin, QuaternionMax), encodeAxis);
        }

        public static void WriteQuaternionWithBits(ExpandableBitArray src, ref int offset, Quaternion rotation, int bitPrecisionPerAxis,
            EncodeAngleAxis encodeAxis = EncodeAngleAxis.XYZ)
        {
            // Unity reports Euler angles in degrees. The clamp below keeps them within 0..360 so
            // that WriteFloat's bounds check cannot throw on them.
            Vector3 eulers = rotation.eulerAngles;

            if ((encodeAxis & EncodeAngleAxis.X) != 0)
                WriteFloat(src, ref offset, Mathf.Clamp(eulers.x, QuaternionMin, QuaternionMax),
                    bitPrecisionPerAxis, QuaternionMin, QuaternionMax);
            if ((encodeAxis & EncodeAngleAxis.Y) != 0)
                WriteFloat(src, ref offset, Mathf.Clamp(eulers.y, QuaternionMin, QuaternionMax),
                    bitPrecisionPerAxis, QuaternionMin, QuaternionMax);
            if ((encodeAxis & EncodeAngleAxis.Z) != 0)
                WriteFloat(src, ref offset, Mathf.Clamp(eulers.z, QuaternionMin, QuaternionMax),
                    bitPrecisionPerAxis, QuaternionMin, QuaternionMax);
        }

        public static void WriteDirectionWithAngle(ExpandableBitArray src, ref int offset, Vector3 value, float degreePrecisionPerAxis)
        {
            WriteDirectionWithBits(src, ref offset, value, GetFloatBitPrecision(degreePrecisionPerAxis, QuaternionMin, QuaternionMax));
        }

        /// <summary>
        /// The layout is a zero flag bit followed by two angles of precisionBitsPerAxis bits each.
        /// </summary>
        public static void WriteDirectionWithBits(ExpandableBitArray src, ref int offset, Vector3 value, int precisionBitsPerAxis)
        {
            WriteBool(src, ref offset, Vector3.zero.Equals(value));
            if (Vector3.zero.Equals(value))
            {
                // For a zero vector the two angle fields are skipped, not written, so every
                // direction uses the same number of bits. The zero test is exact component
                // equality.
                offset += 2 * precisionBitsPerAxis;
                return;
            }
            // Both outputs are treated as radians; they are converted to degrees and wrapped into
            // 0..360 before quantizing.
            TelraRio.Character.Utils.Math.ToSpherical(value, out float r, out float theta);

            WriteFloat(src, ref offset, FixAngle(Mathf.Rad2Deg * r), precisionBitsPerAxis, QuaternionMin, QuaternionMax);
            WriteFloat(src, ref offset, FixAngle(Mathf.Rad2Deg * theta), precisionBitsPerAxis, QuaternionMin, QuaternionMax);
        }

        public static Vector3 ReadDirectionWithAngle(ExpandableBitArray src, ref int offset, float degreePrecisionPerAxis)
        {
            return ReadDirectionWithBits(src, ref offset, GetFloatBitPrecision(degreePrecisionPerAxis, QuaternionMin, QuaternionMax));
        }

        public static Vector3 ReadDirectionWithBits(ExpandableBitArray src, ref int offset, int precisionBitsPerAxis)
        {
            if (ReadBool(src, ref offset))
            {
                // Mirrors the writer by skipping the unused angle fields so later reads stay
                // aligned.
                offset += 2 * precisionBitsPerAxis;
                return Vector3.zero;
            }
            var r = ReadFloat(src, ref offset, precisionBitsPerAxis, QuaternionMin, QuaternionMax);
            var theta = ReadFloat(src, ref offset, precisionBitsPerAxis, QuaternionMin, QuaternionMax);
            TelraRio.Character.Utils.Math.ToCartesian(r * Mathf.Deg2Rad, theta * Mathf.Deg2Rad, out var vector3);
            return vector3;
        }

        private static float FixAngle(float angle)
        {
            // C# remainder keeps the sign of the dividend, so a negative result gets 360 added.
            // Example: -90 becomes 270, and 725 becomes 5.
            angle %= QuaternionMax;
            if (angle < 0) angle += QuaternionMax;
            return angle;
        }

        public static float RoundNull(float value, float minValue, float maxValue, int bitUsed)
        {
            // The threshold range/2^bits is just under one quantization step. Example: -10..10
            // with 8 bits, code 127 decodes to about -0.039, which is below 0.078 and returns 0.
            return Mathf.Abs(value) < Mathf.Abs(maxValue - minValue) / (1L << bitUsed) ? 0 : value;
        }

        public static Vector3 RoundNull(Vector3 value, float minValue, float maxValue, int bitUsed)
        {
            // Vector3 is a struct, so the caller's vector changes only through the returned copy.
            value.x = RoundNull(value.x, minValue, maxValue, bitUsed);
            value.y = RoundNull(value.y, minValue, maxValue, bitUsed);
            value.z = RoundNull(value.z, minValue, maxValue, bitUsed);
            return value;
        }

        public static void WriteEnum<T>(ExpandableBitArray src, ref int offset, T enumValue) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum) throw new BitDataException("Trying to encode non-enum type");

            // The value is encoded as its index in Enum.GetValues, not as its underlying number,
            // which keeps the field small for sparse enums.
            var values = Enum.GetValues(typeof(T));
            for (int i = 0; i < values.Length; i++)
            {
                if (values.GetValue(i).Equals(enumValue))
                {
                    // Uses the range-quantizing WriteInt over 0..Length-1. Example: 5 members give
                    // 3 bits and a step of 4/7, so index 3 is stored as code 5, and ReadEnum gets
                    // back 5*4/7, about 2.86, which rounds to 3.
                    WriteInt(src, ref offset, i, GetIntBitPrecision(0, values.Length - 1),
                        0, values.Length - 1);
                    return;
                }
            }

            // Values that match no declared member reach this throw.
            throw new BitDataException("Enum encoding error. value =" + enumValue + " type =" + typeof(T));
        }

        public static T ReadEnum<T>(ExpandableBitArray src, ref int offset) where T : struct, IConvertible
        {
            Type enumType = typeof(T);
            if (!enumType.IsEnum) throw new BitDataException("Trying to extract non-enum type");

            var values = Enum.GetValues(enumType);
            // Must compute the same bit count and range as WriteEnum, and the rounded index
            // selects the member.
            int value = ReadInt(src, ref offset, GetIntBitPrecision(0, values.Length - 1),
                0, values.Length - 1);

            return (T)values.GetValue(value);
        }

        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            for (int i = 0; i < ba.Length; i++)
            {
                byte b = ba[i];
                // Two lowercase hex digits per byte.
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }

        /// <summary>
        /// The field is fixed size: a length that can hold 0..maxLength, then 2 bytes per UTF-16
        /// code unit, then zero bytes up to maxLength units. Example: maxLength 10 gives a 4-bit
        /// length and 160 bits of text, 164 bits for any string.
        /// </summary>
        public static void WriteString(ExpandableBitArray src, ref int offset, string value, int maxLength)
        {
            // Truncation counts UTF-16 code units, which matches the 2 bytes per unit the rest of
            // the layout assumes.
            if (value.Length > maxLength) value = value.Substring(0, maxLength);

            WriteInt(src, ref offset, value.Length, GetIntBitPrecision(maxLength));

            foreach (var b in Encoding.Unicode.GetBytes(value)) WriteByte(src, ref offset, b);

            for (int i = 0; i < 2 * (maxLength - value.Length); i++)
                WriteByte(src, ref offset, 0);
        }

        public static string ReadString(ExpandableBitArray src, ref int offset, int maxLength)
        {
            // maxLength must equal the writer's value, or the length bits and the padding skip
            // misalign.
            int valueLength = ReadInt(src, ref offset, GetIntBitPrecision(maxLength));

            var data = new byte[valueLength * 2];

            for (int i = 0; i < valueLength * 2; i++)
            {
                data[i] = ReadByte(src, ref offset);
            }

            // Skips the zero padding of the unused units, 16 bits each.
            offset += sizeof(byte) * 2 * BitInByte * (maxLength - valueLength);

            return Encoding.Unicode.GetString(data);
        }

        public static byte[] ToByteArray(ExpandableBitArray src, int offset, int length)
        {
            // One byte per started group of 8 bits: Math.Sign adds a byte when there is a
            // remainder. Example: 10 bits give 2 bytes, and the last 6 bits of the second byte
            // stay zero.
            int minLength = length / BitInByte + Math.Sign(length % BitInByte);
            var result = new byte[minLength];
            for (int i = 0; i < length; i++)
            {
                // Bit i goes into byte i/8 at position 7-(i%8), the same high-first order as
                // WriteByte.
                result[i / BitInByte] |= src[offset + i] ? (byte)(ByteRightBit >> (i % BitInByte)) : (byte)0;
            }
            return result;
        }

        /// <summary>
        /// Here length counts bytes, not bits as in ToByteArray; it writes 8*length bits from
        /// destOffset, high bit first.
        /// </summary>
        public static void CopyFrom(byte[] src, int srcOffset, ExpandableBitArray dest, int destOffset, int length)
        {
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < BitInByte; j++)
                {
                    dest[destOffset + BitInByte * i + j] = (ByteRightBit == (ByteRightBit & (src[srcOffset + i] << j)));
                }
            }
        }
        #endregion
    }
}
