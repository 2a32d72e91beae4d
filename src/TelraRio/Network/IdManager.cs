/*
 * Hands out entity ids 1 to 255 in rotation and writes them as 8-bit integers.
 */
using Assets.Network.BitUtils;

namespace TelraRio.Network
{
    /// <summary>
    /// Entity ids travel in 8 bits; GetId hands out 1..255 in turn, never 0.
    /// </summary>
    public static class IdManager
    {
        private const int IdBits = 8;
        private const int MaxId = 255;

        private static ushort lastId;

        public static void WriteId(BitBuffer buffer, ushort id)
        {
            buffer.WriteInt(id, IdBits, 0, MaxId);
        }

        public static ushort ReadId(BitBuffer buffer)
        {
            return (ushort)buffer.ReadInt(IdBits, 0, MaxId);
        }

        public static ushort GetId()
        {
            // After 255 comes 255 % 255 + 1 = 1, so ids wrap and 0 is never returned.
            lastId = (ushort)(lastId % MaxId + 1);
            return lastId;
        }
    }
}
