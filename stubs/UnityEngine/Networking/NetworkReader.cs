// Stand-in for UNet's NetworkReader: reads what NetworkWriter wrote, in the same order.
using System;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        private readonly byte[] buffer;
        private int position;

        public NetworkReader(byte[] buffer)
        {
            this.buffer = buffer;
        }

        public byte[] ReadBytesAndSize()
        {
            ushort size = ReadUInt16();
            return size == 0 ? new byte[0] : ReadBytes(size);
        }

        internal byte[] ReadBytes(int count)
        {
            if (position + count > buffer.Length)
            {
                throw new IndexOutOfRangeException("NetworkReader:ReadBytes out of range: (" + count + ") " + position + "/" + buffer.Length);
            }
            var result = new byte[count];
            Array.Copy(buffer, position, result, 0, count);
            position += count;
            return result;
        }

        internal byte ReadByte()
        {
            return ReadBytes(1)[0];
        }

        internal ushort ReadUInt16()
        {
            // BitConverter here and in the reads below uses the machine's byte order, whereas
            // Unity's reader always decodes little-endian, so the two agree only on little-endian
            // machines.
            return BitConverter.ToUInt16(ReadBytes(2), 0);
        }

        internal short ReadInt16()
        {
            return BitConverter.ToInt16(ReadBytes(2), 0);
        }

        internal uint ReadUInt32()
        {
            return BitConverter.ToUInt32(ReadBytes(4), 0);
        }
    }
}
