// Stand-in for UNet's NetworkWriter: little-endian bytes; WriteBytesFull puts a ushort length before the bytes.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        private readonly List<byte> buffer = new List<byte>();

        public void WriteBytesFull(byte[] buffer)
        {
            if (buffer == null)
            {
                Write((ushort)0);
                return;
            }
            if (buffer.Length > ushort.MaxValue)
            {
                Debug.LogError("NetworkWriter WriteBytesFull (" + buffer.Length + ") is too large");
                return;
            }
            Write((ushort)buffer.Length);
            this.buffer.AddRange(buffer);
        }

        public byte[] ToArray()
        {
            return buffer.ToArray();
        }

        /// <summary>
        /// These Write overloads are internal here, while UNet's NetworkWriter has public Write
        /// overloads for all its value types.
        /// </summary>
        internal void Write(byte value)
        {
            buffer.Add(value);
        }

        internal void Write(ushort value)
        {
            buffer.AddRange(BitConverter.GetBytes(value));
        }

        internal void Write(short value)
        {
            buffer.AddRange(BitConverter.GetBytes(value));
        }

        internal void Write(uint value)
        {
            buffer.AddRange(BitConverter.GetBytes(value));
        }
    }
}
