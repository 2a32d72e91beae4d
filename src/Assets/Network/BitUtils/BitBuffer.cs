/*
 * Serializes values into and out of a growable bit array through one shared bit cursor, offset.
 * Every Write and Read method passes the array and the cursor by ref to the matching static
 * BitArrayIO helper, so consecutive calls lay values end to end. A read sequence must mirror the
 * write sequence exactly, with the same bit counts, ranges and axis flags, or every later value
 * comes out misaligned. Reading and writing share the one cursor, so ResetOffset must be called
 * between writing a message and reading it back from the same buffer. Fetch and the parameterless
 * ToBinaryString cover only the bits before the cursor.
 */
using System;
using Network.BitUtils;
using UnityEngine;

namespace Assets.Network.BitUtils
{
    public class BitBuffer
    {
        /// <summary>
        /// Initial capacity in bits: 1 &lt;&lt; 14 = 16384.
        /// </summary>
        public const int DefaultLength = 1 << 14;

        private readonly ExpandableBitArray buff;
        /// <summary>
        /// Bit position of the next read or write; Fetch also uses it as the written length.
        /// </summary>
        private int offset;

        public BitBuffer() : this(DefaultLength)
        {
        }

        public BitBuffer(int length)
        {
            buff = new ExpandableBitArray(length);
            offset = 0;
        }

        public BitBuffer(bool[] buff)
        {
            this.buff = new ExpandableBitArray(buff);
            offset = 0;
        }

        /// <summary>
        /// Only moves the cursor; bits already in the array are kept, so a reused buffer still
        /// holds old data beyond any new writes.
        /// </summary>
        public void ResetOffset()
        {
            offset = 0;
        }

        public int GetOffset()
        {
            return offset;
        }

        /// <summary>
        /// Grows the array when addOffset more bits would not fit after the cursor, to at least
        /// 110% of the current length so small writes do not resize each time. Example: length
        /// 16384, offset 16380 and addOffset 10 need 16390, but 1.1 * 16384 = 18022.4 is larger and
        /// is truncated to 18022. Nothing changes while the bits already fit.
        /// </summary>
        public void EnsureOffset(int addOffset)
        {
            if (offset + addOffset > buff.GetLength())
            {
                buff.SetLength((int) Math.Max(offset + addOffset, 1.1*buff.GetLength()));
            }
        }

        public byte[] Fetch()
        {
            return BitArrayIO.ToByteArray(buff, 0, offset);
        }

        /// <summary>
        /// Copies length bytes from src, starting at srcOffset, to the start of the bit array
        /// rather than to the cursor, then advances the cursor by length * BitInByte bits. With the
        /// cursor at 0 beforehand it ends just after the copied bits, so ResetOffset is needed
        /// before reading them.
        /// </summary>
        public void CopyFrom(byte[] src, int srcOffset, int length)
        {
            BitArrayIO.CopyFrom(src, srcOffset, buff, 0, length);
            offset += BitArrayIO.BitInByte*length;
        }

        public string ToBinaryString(int from, int maxLength)
        {
            return BitArrayIO.BitArrayToString(buff, from, maxLength);
        }

        public string ToBinaryString()
        {
            return ToBinaryString(0, offset);
        }

        public void WriteByte(byte value)
        {
            BitArrayIO.WriteByte(buff, ref offset, value);
        }

        public byte ReadByte()
        {
            return BitArrayIO.ReadByte(buff, ref offset);
        }

        public void WriteShort(short value)
        {
            BitArrayIO.WriteShort(buff, ref offset, value);
        }

        public short ReadShort()
        {
            return BitArrayIO.ReadShort(buff, ref offset);
        }

        public void WriteUShort(ushort value)
        {
            BitArrayIO.WriteUShort(buff, ref offset, value);
        }

        public ushort ReadUShort()
        {
            return BitArrayIO.ReadUShort(buff, ref offset);
        }

        public int ReadInt()
        {
            return BitArrayIO.ReadInt(buff, ref offset);
        }

        public uint ReadUInt()
        {
            return BitArrayIO.ReadUInt(buff, ref offset);
        }

        public void WriteInt(int value)
        {
            BitArrayIO.WriteInt(buff, ref offset, value);
        }

        public void WriteUInt(uint value)
        {
            BitArrayIO.WriteUInt(buff, ref offset, value);
        }

        /// <summary>
        /// The three WriteInt overloads differ only in the range description they forward; each
        /// value must be read back with the ReadInt overload taking the same arguments.
        /// </summary>
        public void WriteInt(int value, int bits, int min, int max)
        {
            BitArrayIO.WriteInt(buff, ref offset, value, bits, min, max);
        }

        public void WriteInt(int value, int min, int valueCount)
        {
            BitArrayIO.WriteInt(buff, ref offset, value, min, valueCount);
        }

        public void WriteInt(int value, int bits)
        {
            BitArrayIO.WriteInt(buff, ref offset, value, bits);
        }

        public int ReadInt(int bits, int min, int max)
        {
            return BitArrayIO.ReadInt(buff, ref offset, bits, min, max);
        }

        public int ReadInt(int bits)
        {
            return BitArrayIO.ReadInt(buff, ref offset, bits);
        }

        public int ReadInt(int min, int valueCount)
        {
            return BitArrayIO.ReadInt(buff, ref offset, min, valueCount);
        }

        public void WriteBool(bool value)
        {
            BitArrayIO.WriteBool(buff, ref offset, value);
        }

        public bool ReadBool()
        {
            return BitArrayIO.ReadBool(buff, ref offset);
        }

        public void WriteFloat(float value, int bits, float min, float max)
        {
            BitArrayIO.WriteFloat(buff, ref offset, value, bits, min, max);
        }

        /// <summary>
        /// isRoundNull is passed only on the read side; WriteFloat has no such parameter.
        /// </summary>
        public float ReadFloat(int bits, float min, float max, bool isRoundNull = false)
        {
            return BitArrayIO.ReadFloat(buff, ref offset, bits, min, max, isRoundNull);
        }

        /// <summary>
        /// The axis flags are forwarded unchanged, and ReadVector3 must be given the same flags.
        /// </summary>
        public void WriteVector3(Vector3 value, int bits, float min, float max,
            EncodeAngleAxis axis = EncodeAngleAxis.XYZ)
        {
            BitArrayIO.WriteVector3(buff, ref offset, value, bits, min, max, axis);
        }

        public Vector3 ReadVector3(int bits, float min, float max,
            EncodeAngleAxis axis = EncodeAngleAxis.XYZ, bool isRoundNull = false)
        {
            return BitArrayIO.ReadVector3(buff, ref offset, bits, min, max, axis, isRoundNull);
        }

        public Vector2 ReadVector2(int bits, float min, float max,
            EncodeAngleAxis axis = EncodeAngleAxis.XY, bool isRoundNull = false)
        {
            return BitArrayIO.ReadVector2(buff, ref offset, bits, min, max, axis, isRoundNull);
        }

        public void WriteVector2(Vector2 value, int bits, float min, float max,
            EncodeAngleAxis axis = EncodeAngleAxis.XY)
        {
            BitArrayIO.WriteVector2(buff, ref offset, value, bits, min, max, axis);
        }

        public Quaternion ReadQuaternionWithAngle(float precision,
            EncodeAngleAxis axis = EncodeAngleAxis.XYZ)
        {
            return BitArrayIO.ReadQuaternionWithAngle(buff, ref offset, precision, axis);
        }

        public void WriteQuaternionWithAngle(Quaternion rotation, float precision,
            EncodeAngleAxis axis = EncodeAngleAxis.XYZ)
        {
            BitArrayIO.WriteQuaternionWithAngle(buff, ref offset, rotation, precision, axis);
        }

        public void WriteQuaternionWithBits(Quaternion rotation, int bits,
            EncodeAngleAxis axis = EncodeAngleAxis.XYZ)
        {
            BitArrayIO.WriteQuaternionWithBits(buff, ref offset, rotation, bits, axis);
        }

        public Quaternion ReadQuaternionWithBits(int bits, EncodeAngleAxis axis = EncodeAngleAxis.XYZ)
        {
            return BitArrayIO.ReadQuaternionWithBits(buff, ref offset, bits, axis);
        }

        public void WriteDirectionWithAngle(Vector3 data, float precision)
        {
            BitArrayIO.WriteDirectionWithAngle(buff, ref offset, data, precision);
        }

        public void WriteDirectionWithBits(Vector3 value, int bits)
        {
            BitArrayIO.WriteDirectionWithBits(buff, ref offset, value, bits);
        }

        public Vector3 ReadDirectionWithAngle(float precision)
        {
            return BitArrayIO.ReadDirectionWithAngle(buff, ref offset, precision);
        }

        public Vector3 ReadDirectionWithBits(int bits)
        {
            return BitArrayIO.ReadDirectionWithBits(buff, ref offset, bits);
        }

        /// <summary>
        /// The reader must name the same enum type T as the writer.
        /// </summary>
        public void WriteEnum<T>(T enumValue) where T : struct, IConvertible
        {
            BitArrayIO.WriteEnum(buff, ref offset, enumValue);
        }

        public T ReadEnum<T>() where T : struct, IConvertible
        {
            return BitArrayIO.ReadEnum<T>(buff, ref offset);
        }

        /// <summary>
        /// ReadString also takes maxLength; pass it the same value the writer used.
        /// </summary>
        public void WriteString(string value, int maxLength)
        {
            BitArrayIO.WriteString(buff, ref offset, value, maxLength);
        }

        public string ReadString(int maxLength)
        {
            return BitArrayIO.ReadString(buff, ref offset, maxLength);
        }

        /// <summary>
        /// Writes value once per step, one bit each; zero or a negative length writes nothing
        /// because the loop tests length before decrementing.
        /// </summary>
        public void WriteBool(bool value, int length)
        {
            while (length-- > 0)
                BitArrayIO.WriteBool(buff, ref offset, value);
        }

        /// <summary>
        /// Skips length bits without writing them; the skipped bits keep whatever the array already
        /// holds, which is false in a newly created array.
        /// </summary>
        public void WriteVoid(int length)
        {
            offset += length;
        }

        /// <summary>
        /// Read-side counterpart of WriteVoid: skips the same number of bits.
        /// </summary>
        public void ReadVoid(int length)
        {
            offset += length;
        }
    }
}
