/*
 * Packs numbers, flags, strings, enums, rotations and directions into a bit string stored
 * most-significant-bit first in rawData, with length giving how many leading bits are valid.
 * Writers call a From... factory for each value and join the pieces with Add; readers call
 * Extract... methods in the same order with the same ranges and bit counts, each splitting off the
 * bits it needs and returning the remainder through an out parameter for the next call. Floats and
 * scaled ints are quantized linearly over min..max into 2^bits - 1 steps. Add and Split build new
 * objects and leave the receiver's bytes unchanged.
 */
using System;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Network.BitUtils
{
    public class BitData
    {
        private const long Mask = 0xFF;
        private const int BitInByte = 8;

        private const string MinMaxExceptionMessage = "Min is greater than max {0}<{1}";
        private const string BoundsExceptionMessage = "Data is out of bounds {0}<{1}<{2}";

        /////////////////////////////////////////////////////
        ///Sphere angles
        //There is some optimization for sphere angles
        //We dont put angle1 to last position, cause most of the time it equals Mathf.PI/2 and not give us entropy
        private const float MinsSphereAngle1 = 0f;
        private const float MaxSphereAngle1 = 180f;
        private const float MinSphereAngle2 = 0f;
        /// <summary>
        /// MaxSphereAngle2 also serves as the 0..360 range for every Euler angle in the quaternion
        /// methods and as the wrap limit in FixAngle.
        /// </summary>
        private const float MaxSphereAngle2 = 360f;
        /////////////////////////////////////////////////////

        private byte[] rawData;
        /// <summary>
        /// Number of valid bits; rawData may hold more, and the extra low bits of the last byte are
        /// padding.
        /// </summary>
        private int length;

        public BitData(byte[] rawData)
        {
            this.rawData = rawData;
            length = rawData.Length * BitInByte;
        }

        /// <summary>
        /// length may be smaller than rawData can hold; GetFloat shifts the surplus bits out.
        /// </summary>
        public BitData(byte[] rawData, int length)
        {
            this.length = length;
            this.rawData = rawData;
        }

        private BitData()
        {
        }

        private static void CheckMinMax(float min, float max)
        {
            if (min > max)
                throw new BitDataException(string.Format(MinMaxExceptionMessage, min, max));
        }

        private static void CheckMinMax(int min, int max)
        {
            if (min > max)
                throw new BitDataException(string.Format(MinMaxExceptionMessage, min, max));
        }

        private static void CheckBounds(float value, float min, float max)
        {
            if (value > max || value < min)
                throw new BitDataException(string.Format(BoundsExceptionMessage, min, value, max));
        }

        private static void CheckBounds(int value, int min, int max)
        {
            if (value > max || value < min)
                throw new BitDataException(string.Format(BoundsExceptionMessage, min, value, max));
        }

        /// <summary>
        /// Wraps an angle into [0, 360). C# % keeps the sign of the dividend, so -90 stays -90 and
        /// is then raised to 270; 360 becomes 0 and 725 becomes 5.
        /// </summary>
        private static float FixAngle(float angle)
        {
            angle %= MaxSphereAngle2;
            if (angle < 0)
                angle += MaxSphereAngle2;
            return angle;
        }

        public int BitLength
        {
            get { return length; }
        }

        /// <summary>
        /// Size of one quantization step: the range is divided into 2^bitCount - 1 steps, so 8 bits
        /// over 0..360 gives 360 / 255 ≈ 1.41.
        /// </summary>
        public static float GetPrecision(int bitCount, float min, float max)
        {
            CheckMinMax(min, max);

            var diff = max - min;
            float parts = (1L << bitCount) - 1L;
            return diff/parts;
        }

        /// <summary>
        /// Smallest bit count whose 2^bits levels cover (max - min) / requiredPrecision, e.g.
        /// 0..360 at precision 1 gives ceil(log2 360) = ceil(8.49) = 9. A requiredPrecision at or
        /// above the range yields 0 or fewer bits, which FromFloat rejects.
        /// </summary>
        public static int GetFloatBitPrecision(float requiredPrecision, float min, float max)
        {
            CheckMinMax(min, max);
            var diff = (max - min)/requiredPrecision;
            var bitsToSend = Mathf.Log(diff, 2);
            var bitCount = Mathf.CeilToInt(bitsToSend);
            return bitCount;
        }

        /// <summary>
        /// Bits for the max - min + 1 values of the range. Example: 0..7 gives ceil(log2 8) = 3
        /// bits and 0..8 gives 4. When min equals max it gives 0 bits.
        /// </summary>
        public static int GetIntBitPrecision(int min, int max)
        {
            CheckMinMax(min, max);
            var diff = max - min + 1;
            var bitsToSend = Mathf.Log(diff, 2);
            return Mathf.CeilToInt(bitsToSend);
        }

        /// <summary>
        /// Returns exactly 0 when the value's magnitude is below the range divided by 2^bitUsed.
        /// Example: range -10..10 with 8 bits gives a threshold of 20 / 256 ≈ 0.078, so 0.039
        /// becomes 0 while 0.1 is kept.
        /// </summary>
        public static float RoundNull(float value, float minValue, float maxValue, int bitUsed)
        {
            return Mathf.Abs(value) < Mathf.Abs(maxValue - minValue)/(1L << bitUsed) ? 0 : value;
        }

        /// <summary>
        /// Total bits FromQuaternion writes: one 0..360 angle width for each of X, Y and Z set in
        /// encodeAxis, e.g. XYZ at precision 1 gives 3 * 9 = 27.
        /// </summary>
        public static int GetBitPrecisionQuaternion(float requiredAnglePrecision,
            EncodeAngleAxis encodeAxis = EncodeAngleAxis.XYZ)
        {
            var result = 0;
            if ((encodeAxis & EncodeAngleAxis.X) != 0)
                result++;
            if ((encodeAxis & EncodeAngleAxis.Y) != 0)
                result++;
            if ((encodeAxis & EncodeAngleAxis.Z) != 0)
                result++;
            result *= GetFloatBitPrecision(requiredAnglePrecision, 0.0f, MaxSphereAngle2);
            return result;
        }

        public static BitData FromFloat(float data, int precisionBits, float minValue, float maxValue)
        {
            if (precisionBits <= 0)
                throw new BitDataException("Percision bits should be > 0");

            CheckMinMax(minValue, maxValue);
            CheckBounds(data, minValue, maxValue);

            // The range is divided into 2^bits - 1 steps and data - min is rounded to the nearest
            // step index. Example: 0..360 with 8 bits has steps of about 1.412, so 90 gives 63.75,
            // rounded to 64, which GetFloat decodes as about 90.35.
            float diff = maxValue - minValue;
            float parts = (1L << precisionBits) - 1L;
            var precision = diff/parts;

            var valueWithoutMin = data - minValue;

            long encoded = Mathf.RoundToInt(valueWithoutMin/precision);

            return EncodeLong(encoded, precisionBits);
        }

        private static BitData EncodeLong(long encoded, int precisionBits)
        {
            return EncodeLong(encoded, precisionBits, 0);
        }

        /// <summary>
        /// Writes the low precisionBits bits of encoded MSB-first into ceil(precisionBits / 8)
        /// bytes, left-aligned so the unused low bits of the last byte are zero; higher bits of
        /// encoded are discarded. Each pass shifts the byte mask onto the highest eight bits still
        /// remaining and moves them into one byte. Example: 718 (1011001110) in 10 bits gives 718
        /// &gt;&gt; 2 = 179 in byte 0 and the low bits 10 shifted left by 6, that is 128, in byte
        /// 1.
        /// </summary>
        private static BitData EncodeLong(long encoded, int precisionBits, int offset)
        {
            var neededBytesCount = precisionBits/BitInByte + Math.Sign(precisionBits%BitInByte);
            var result = new BitData(new byte[neededBytesCount], precisionBits);

            var bits = precisionBits;

            for (var i = 0; i < neededBytesCount; i++)
            {
                long mask = BitShiftR(Mask, BitInByte - bits);
                long bx = mask & encoded;
                bx = BitShiftR(bx, bits - BitInByte);
                result.rawData[offset + i] = (byte) bx;
                bits -= BitInByte;
            }
            return result;
        }

        /// <summary>
        /// Scales like FromFloat, so the sent index equals value - min only when max - min is
        /// 2^bits - 1; ExtractInt and GetInt reverse this scaling.
        /// </summary>
        public static BitData FromInt(int data, int precisionBits, int minValue, int maxValue)
        {
            if (precisionBits <= 0)
                throw new BitDataException("Percision bits should be > 0");

            CheckMinMax(minValue, maxValue);
            CheckBounds(data, minValue, maxValue);

            int diff = maxValue - minValue;
            float parts = (1L << precisionBits) - 1L;
            var precision = diff/parts;

            var valueWithoutMin = data - minValue;

            long encoded = Mathf.RoundToInt(valueWithoutMin/precision);

            return EncodeLong(encoded, precisionBits);
        }

        /// <summary>
        /// Sends value - min unscaled using ceil(log2(max - min + 1)) bits.
        /// </summary>
        public static BitData FromInt(int data, int minValue, int maxValue)
        {
            CheckMinMax(minValue, maxValue);
            CheckBounds(data, minValue, maxValue);

            // When min equals max this is 0, and EncodeLong returns an empty BitData of length 0.
            var precisionBits = GetIntBitPrecision(minValue, maxValue);

            var valueWithoutMin = data - minValue;

            long encoded = valueWithoutMin;

            return EncodeLong(encoded, precisionBits);
        }

        /// <summary>
        /// One bit, stored as the top bit of a single byte: 128 for true, 0 for false.
        /// </summary>
        public static BitData FromBool(bool data)
        {
            var result = new BitData();
            result.rawData = new[] {!data ? (byte) 0 : (byte) 128};
            result.length = 1;
            return result;
        }

        /// <summary>
        /// Builds a fixed field of stringLength + 1 bytes: the UTF-8 bytes, a newline terminator,
        /// then zero bytes. stringLength counts bytes, not characters, and the encoded text must be
        /// at most stringLength bytes or the copy or the terminator write throws. Example: "ab"
        /// with stringLength 4 gives 97, 98, 10, 0, 0, which is 40 bits.
        /// </summary>
        public static BitData FromString(string value, int stringLength)
        {
            var strData = Encoding.UTF8.GetBytes(value);
            var rawData = new byte[stringLength + 1];
            strData.CopyTo(rawData, 0);
            rawData[strData.Length] = Encoding.UTF8.GetBytes("\n")[0];

            return new BitData(rawData);
        }

        /// <summary>
        /// Decodes all bytes, measures in bytes the text before the last newline, and decodes only
        /// that many leading bytes, so the terminator and zero padding are left out. Without any
        /// newline, LastIndexOf returns -1 and Substring throws.
        /// </summary>
        public string GetString()
        {
            string str = Encoding.UTF8.GetString(rawData);
            var strData = new byte[Encoding.UTF8.GetByteCount(str.Substring(0, str.LastIndexOf("\n")))];
            for (var i = 0; i < strData.Length; i++)
            {
                strData[i] = rawData[i];
            }
            return Encoding.UTF8.GetString(strData);
        }

        /// <summary>
        /// Consumes the (stringLength + 1) * 8 bits that FromString produced, so stringLength must
        /// match the writer's.
        /// </summary>
        public string ExtractString(int stringLength, out BitData restBits)
        {
            BitData currentBits;
            Split((stringLength + 1)*BitInByte, out currentBits, out restBits);
            return currentBits.GetString();
        }

        /// <summary>
        /// Encodes each selected Euler angle in X, Y, Z order as a float over 0..360 with one
        /// shared width, joining the pieces with Add. The clamp keeps each angle inside the bounds
        /// FromFloat checks. With no axis flag set the result is null.
        /// </summary>
        public static BitData FromQuaternion(Quaternion rotation, float requiredPrecision,
            EncodeAngleAxis encodeAxis = EncodeAngleAxis.XYZ)
        {
            var angles = rotation.eulerAngles;
            var precision = GetFloatBitPrecision(requiredPrecision, 0, MaxSphereAngle2);

            BitData result = null;

            if ((encodeAxis & EncodeAngleAxis.X) != 0)
                result = FromFloat(Mathf.Clamp(angles.x, 0.0f, MaxSphereAngle2), precision, 0.0f, MaxSphereAngle2);

            if ((encodeAxis & EncodeAngleAxis.Y) != 0)
                if (result == null)
                    result = FromFloat(Mathf.Clamp(angles.y, 0.0f, MaxSphereAngle2), precision, 0.0f, MaxSphereAngle2);
                else
                    result = result.Add(FromFloat(Mathf.Clamp(angles.y, 0.0f, MaxSphereAngle2), precision, 0.0f,
                                                  MaxSphereAngle2));

            if ((encodeAxis & EncodeAngleAxis.Z) != 0)
                if (result == null)
                    result = FromFloat(Mathf.Clamp(angles.z, 0.0f, MaxSphereAngle2), precision, 0.0f, MaxSphereAngle2);
                else
                    result = result.Add(FromFloat(Mathf.Clamp(angles.z, 0.0f, MaxSphereAngle2), precision, 0.0f,
                                                  MaxSphereAngle2));

            return result;
        }

        /// <summary>
        /// Sends the value's position in Enum.GetValues order, not its numeric value, through the
        /// scaled FromInt over 0..count - 1. Example: 5 values give 3 bits and a step of 4 / 7, so
        /// index 3 is sent as 5; ExtractEnum decodes 5 * 4 / 7 ≈ 2.86 and rounds it back to 3. An
        /// enum with a single value needs 0 bits, which FromInt rejects.
        /// </summary>
        public static BitData FromEnum<T>(T enumValue) where T : struct, IConvertible
        {
            if (typeof(T).IsEnum == false)
                throw new BitDataException("Trying to encode non-enum type");

            var enumValues = Enum.GetValues(typeof(T));

            var enumIndex = -1;
            for (var i = 0; i < enumValues.Length; i++)
            {
                if (enumValues.GetValue(i).Equals(enumValue))
                {
                    enumIndex = i;
                    break;
                }
            }

            if (enumIndex == -1)
                throw new BitDataException("Enum encoding error. value =" + enumValue + " type =" + typeof(T));

            var precision = GetIntBitPrecision(0, enumValues.Length - 1);

            return FromInt(enumIndex, precision, 0, enumValues.Length - 1);
        }

        /// <summary>
        /// Converts a non-zero vector to spherical angles in degrees: angle1 is the angle from +Z,
        /// acos(z / |v|) in 0..180, and angle2 is atan2(y, x) wrapped into 0..360. Each angle gets
        /// its own width, so 1 degree precision costs 8 + 9 = 17 bits. The magnitude is not sent.
        /// </summary>
        public static BitData FromDirection(Vector3 data, float requiredPrecision)
        {
            if (Vector3.zero.Equals(data))
                throw new BitDataException("Direction vector is zero");

            var angle1 = FixAngle(Mathf.Acos(data.z/data.magnitude)*Mathf.Rad2Deg);
            var angle2 = FixAngle(Mathf.Atan2(data.y, data.x)*Mathf.Rad2Deg);

            var precision1 = GetFloatBitPrecision(requiredPrecision, MinsSphereAngle1, MaxSphereAngle1);
            var precision2 = GetFloatBitPrecision(requiredPrecision, MinSphereAngle2, MaxSphereAngle2);

            var result = FromFloat(angle1, precision1, MinsSphereAngle1, MaxSphereAngle1);
            result = result.Add(FromFloat(angle2, precision2, MinSphereAngle2, MaxSphereAngle2));

            return result;
        }

        public Vector3 ExtractDirection(float requiredPrecision, out BitData restBits)
        {
            var precision1 = GetFloatBitPrecision(requiredPrecision, MinsSphereAngle1, MaxSphereAngle1);
            var precision2 = GetFloatBitPrecision(requiredPrecision, MinSphereAngle2, MaxSphereAngle2);

            var bitData = this;
            var angle1 = bitData.ExtractFloat(MinsSphereAngle1, MaxSphereAngle1, precision1, out bitData)*
                         Mathf.Deg2Rad;
            var angle2 = bitData.ExtractFloat(MinSphereAngle2, MaxSphereAngle2, precision2, out bitData)*
                         Mathf.Deg2Rad;

            restBits = bitData;
            return new Vector3(Mathf.Sin(angle1)*Mathf.Cos(angle2), Mathf.Sin(angle1)*Mathf.Sin(angle2), Mathf.Cos(angle1));
        }

        /// <summary>
        /// Shifts right for a non-negative shift and left by -shift otherwise; the byte overload
        /// truncates to eight bits after a left shift, which is how Add and Split drop bits that
        /// cross a byte boundary.
        /// </summary>
        private static long BitShiftR(long value, int shift)
        {
            if (shift >= 0)
                return value >> shift;
            return value << -shift;
        }

        private static byte BitShiftR(byte value, int shift)
        {
            if (shift >= 0)
                return (byte) (value >> shift);
            return (byte) (value << -shift);
        }

        /// <summary>
        /// Argument order is min, max, bits, unlike FromFloat's bits, min, max.
        /// </summary>
        public float ExtractFloat(float minValue, float maxValue, int bitUsed, out BitData restBits, bool isRoundNull = false)
        {
            BitData currentBits;
            Split(bitUsed, out currentBits, out restBits);
            return currentBits.GetFloat(minValue, maxValue, isRoundNull);
        }

        /// <summary>
        /// Decodes through GetFloat and rounds, so it reverses the FromInt overload that takes a
        /// bit count.
        /// </summary>
        public int ExtractInt(int minValue, int maxValue, int bitUsed, out BitData restBits)
        {
            BitData currentBits;
            Split(bitUsed, out currentBits, out restBits);
            return (int) Mathf.Round(currentBits.GetFloat(minValue, maxValue));
        }

        /// <summary>
        /// Split clears the padding bits of the one-bit piece, so GetBool sees only the flag.
        /// </summary>
        public bool ExtractBool(out BitData restBits)
        {
            BitData currentBits;
            Split(1, out currentBits, out restBits);
            return currentBits.GetBool();
        }

        /// <summary>
        /// Reads only the axes set in encodeAxis, in X, Y, Z order with FromQuaternion's width;
        /// unset axes become 0 degrees before Quaternion.Euler.
        /// </summary>
        public Quaternion ExtractQuaternion(float requiredPrecision, out BitData restBits,
            EncodeAngleAxis encodeAxis = EncodeAngleAxis.XYZ)
        {
            var precision = GetFloatBitPrecision(requiredPrecision, 0, MaxSphereAngle2);

            BitData currentBits = this;
            float valueX = (encodeAxis & EncodeAngleAxis.X) == 0
                               ? 0f
                               : currentBits.ExtractFloat(0.0f, MaxSphereAngle2, precision, out currentBits);
            float valueY = (encodeAxis & EncodeAngleAxis.Y) == 0
                               ? 0f
                               : currentBits.ExtractFloat(0.0f, MaxSphereAngle2, precision, out currentBits);
            float valueZ = (encodeAxis & EncodeAngleAxis.Z) == 0
                               ? 0f
                               : currentBits.ExtractFloat(0.0f, MaxSphereAngle2, precision, out currentBits);

            var rotation = new Vector3(valueX, valueY, valueZ);

            restBits = currentBits;

            return Quaternion.Euler(rotation);
        }

        /// <summary>
        /// Maps the index written by FromEnum back to a value through Enum.GetNames, which lists
        /// names in the same order as Enum.GetValues.
        /// </summary>
        public T ExtractEnum<T>(out BitData restBits) where T : struct, IConvertible
        {
            var enumType = typeof(T);

            if (enumType.IsEnum == false)
                throw new BitDataException("Trying to extract non-enum type");

            var enumValues = Enum.GetValues(enumType);
            var enumIndex = ExtractInt(0, enumValues.Length - 1,
                                       GetIntBitPrecision(0, enumValues.Length - 1), out restBits);

            return (T) Enum.Parse(enumType, Enum.GetNames(enumType)[enumIndex]);
        }

        /// <summary>
        /// Rebuilds the integer from MSB-first bytes, shifting each byte right by 8 minus the bits
        /// still expected, then scales it by (max - min) / (2^length - 1) and adds the lower bound.
        /// Example: bytes 179, 128 with length 10 give 179 &lt;&lt; 2 = 716 plus 128 &gt;&gt; 6 =
        /// 2, which is 718. Abs and Min give the same result when min and max are swapped.
        /// </summary>
        public float GetFloat(float minValue, float maxValue, bool isRoundNull = false)
        {
            if (rawData == null)
                throw new Exception("Bit data is empty");

            long result = 0;
            var bits = length;

            for (var i = 0; i < rawData.Length; i++)
            {
                long x = rawData[i];
                x = BitShiftR(x, BitInByte - bits);
                result = x | result;
                bits -= BitInByte;
            }

            float diff = Mathf.Abs(maxValue - minValue);
            var parts = (1L << length) - 1L;
            var precision = diff/parts;
            var calculatedDiff = result*precision;
            var valueWithoutMin = calculatedDiff + Mathf.Min(minValue, maxValue);
            if (isRoundNull)
                valueWithoutMin = RoundNull(valueWithoutMin, minValue, maxValue, length);

            return valueWithoutMin;
        }

        public int GetInt(int minValue, int maxValue)
        {
            var res = GetFloat(minValue, maxValue);
            return Mathf.RoundToInt(res);
        }

        /// <summary>
        /// True when any bit of the first byte is set; this is the flag alone only when the padding
        /// is zero, as Split leaves it.
        /// </summary>
        public bool GetBool()
        {
            if (rawData == null || rawData.Length < 1)
                throw new Exception("Bit data is empty");

            return rawData[0] > 0;
        }

        /// <summary>
        /// Returns a new BitData with this object's bits followed by data's. Each byte of data is
        /// split at shift: its high part is ORed into the free low bits of the current last byte,
        /// and its low part, moved to the top, starts the next byte. Example: 3 bits abc plus the
        /// 10 bits 179, 128 give 13 bits in 2 bytes, abc10110 then 01110000. When this length is a
        /// multiple of 8, shift is 8, the high part is 0 and each byte is copied whole into the
        /// next slot. A null data, or one without bytes, only copies this.
        /// </summary>
        public BitData Add(BitData data)
        {
            var overallLength = length + (data != null ? data.length : 0);
            var rem = overallLength%BitInByte;
            var neededBytesCount = overallLength/BitInByte + (rem > 0 ? 1 : 0);

            var result = new BitData {length = overallLength, rawData = new byte[neededBytesCount]};

            Array.Copy(rawData, result.rawData, rawData.Length);

            if (data == null || data.rawData == null)
                return result;

            var dataRawData = new byte[data.rawData.Length];
            Array.Copy(data.rawData, dataRawData, dataRawData.Length);

            var bitsOfLastByteUsed = rawData.Length - 1;

            var shift = length%BitInByte;
            if (shift == 0)
                shift = BitInByte;

            for (var i = 0; i < dataRawData.Length; i++)
            {
                byte bitsOfCurrentByte = BitShiftR(dataRawData[i], shift);
                byte bitsOfNextByte = BitShiftR(dataRawData[i], shift - BitInByte);

                result.rawData[bitsOfLastByteUsed] = (byte) (result.rawData[bitsOfLastByteUsed] | (bitsOfCurrentByte));
                if (bitsOfLastByteUsed < result.rawData.Length - 1)
                    result.rawData[bitsOfLastByteUsed + 1] = bitsOfNextByte;

                bitsOfLastByteUsed++;
            }
            return result;
        }

        /// <summary>
        /// Chains Add left to right; an empty array throws on data[0].
        /// </summary>
        public BitData Add(params BitData[] data)
        {
            var result = Add(data[0]);
            for (var i = 1; i < data.Length; i++)
            {
                result = result.Add(data[i]);
            }
            return result;
        }

        /// <summary>
        /// Takes the first splitBitCount bits as dataLeft, clearing the padding of its last byte,
        /// and the rest as dataRight, moved to start at the top of its first byte. Each right byte
        /// is the current source byte shifted left by shift, ORed with the top bits of the next
        /// source byte. Example: splitting 13 bits at 3 gives a 3-bit left piece and a 10-bit right
        /// piece whose byte 0 is raw[0] &lt;&lt; 3 | raw[1] &gt;&gt; 5. Splitting at exactly
        /// BitLength leaves an empty right piece.
        /// </summary>
        public void Split(int splitBitCount, out BitData dataLeft, out BitData dataRight)
        {
            if (splitBitCount <= 0)
                throw new BitDataException("splitBitCount should be > 0");

            if (BitLength < splitBitCount)
                throw new BitDataException("Inconsistent data: Trying to get more data then BitData contains.");

            dataLeft = new BitData {length = splitBitCount};
            var rem = splitBitCount%BitInByte;
            dataLeft.rawData = new byte[splitBitCount/BitInByte + (rem > 0 ? 1 : 0)];

            Array.Copy(rawData, dataLeft.rawData, dataLeft.rawData.Length);

            if (rem > 0)
            {
                byte bits = dataLeft.rawData[dataLeft.rawData.Length - 1];
                bits = BitShiftR(bits, BitInByte - rem);
                dataLeft.rawData[dataLeft.rawData.Length - 1] = BitShiftR(bits, -(BitInByte - rem));
            }

            dataRight = new BitData {length = length - splitBitCount};
            rem = dataRight.length%BitInByte;
            dataRight.rawData = new byte[dataRight.length/BitInByte + (rem > 0 ? 1 : 0)];

            var shift = splitBitCount % BitInByte;
            if (shift == 0)
                shift = BitInByte;

            int bitsOfCurrentByteUsed = dataLeft.rawData.Length - 1;

            for (var i = 0; i < dataRight.rawData.Length; i++)
            {
                dataRight.rawData[i] = BitShiftR(rawData[bitsOfCurrentByteUsed], -shift);
                if (bitsOfCurrentByteUsed < rawData.Length - 1)
                {
                    byte bitsOfNextByte = BitShiftR(rawData[bitsOfCurrentByteUsed + 1], BitInByte - shift);
                    dataRight.rawData[i] = (byte)(dataRight.rawData[i] | bitsOfNextByte);
                }
                bitsOfCurrentByteUsed++;
            }
        }

        /// <summary>
        /// datas[i] is replaced by its first splitBitCounts[i] bits and datas[i + 1] gets the rest,
        /// so the array has one more entry than the counts, the last being the remainder. Example:
        /// 13 bits with counts 3, 5 give pieces of 3, 5 and 5 bits.
        /// </summary>
        public void Split(int[] splitBitCounts, out BitData[] datas)
        {
            datas = new BitData[splitBitCounts.Length + 1];

            datas[0] = this;

            for (int i = 0; i < splitBitCounts.Length; i++)
                datas[i].Split(splitBitCounts[i], out datas[i], out datas[i + 1]);
        }

        /// <summary>
        /// Returns the internal array, not a copy, so changing it changes this BitData.
        /// </summary>
        public byte[] GetRawData()
        {
            return rawData;
        }
    }
}
