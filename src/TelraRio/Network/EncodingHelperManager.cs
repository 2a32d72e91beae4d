/*
 * Holds the scene's value ranges and the encodings built on them. Positions are clamped into the
 * Min/Max box and written as three quantised floats. Respawn-point ids use just enough bits for
 * the respawn points present when Init last ran. Writer and reader must share the same bounds,
 * precision and respawn-point count, or the bit streams fall out of step.
 */
using Assets.Network.BitUtils;
using UnityEngine;

namespace TelraRio.Network
{
    /// <summary>
    /// Shared encodings whose ranges are scene settings: world positions within the Min/Max bounds,
    /// respawn-point ids and the round timer.
    /// </summary>
    public class EncodingHelperManager : MonoBehaviour
    {
        public static EncodingHelperManager Instance;

        public CustomNetworkManager CustomNetworkManager;

        public float MinX = -1000f;
        public float MaxX = 1000f;
        public float MinY = -100f;
        public float MaxY = 500f;
        public float MinZ = -1000f;
        public float MaxZ = 1000f;

        public float minTime = 0f;
        public float maxTime = 3600f;
        /// <summary>
        /// Bits of the round timer.
        /// </summary>
        public int precision = 16;

        /// <summary>
        /// One bit until Init sizes it from the scene.
        /// </summary>
        private int resPointBits = 1;

        private void Awake()
        {
            Instance = this;
            Init();
        }

        /// <summary>
        /// Sizes respawn-point ids for the respawn points of the loaded locations.
        /// </summary>
        public void Init()
        {
            int count = FindObjectsOfType<AvatarRespawnPoint>().Length;
            // Ids run from 0 to count - 1; Mathf.Max keeps the upper bound at least 1 when there
            // are no points or only one.
            resPointBits = BitArrayIO.GetIntBitPrecision(0, Mathf.Max(1, count - 1));
        }

        public void WritePosition(BitBuffer buffer, Vector3 position, float precision)
        {
            // Each axis is clamped first, so an x of 1500 is sent as 1000; the bit count per axis
            // is derived from the precision and that axis's range.
            buffer.WriteFloat(Mathf.Clamp(position.x, MinX, MaxX), BitArrayIO.GetFloatBitPrecision(precision, MinX, MaxX), MinX, MaxX);
            buffer.WriteFloat(Mathf.Clamp(position.y, MinY, MaxY), BitArrayIO.GetFloatBitPrecision(precision, MinY, MaxY), MinY, MaxY);
            buffer.WriteFloat(Mathf.Clamp(position.z, MinZ, MaxZ), BitArrayIO.GetFloatBitPrecision(precision, MinZ, MaxZ), MinZ, MaxZ);
        }

        public Vector3 ReadPosition(BitBuffer buffer, float precision)
        {
            // Reads the axes in the same order and with the same bit counts as WritePosition.
            float x = buffer.ReadFloat(BitArrayIO.GetFloatBitPrecision(precision, MinX, MaxX), MinX, MaxX);
            float y = buffer.ReadFloat(BitArrayIO.GetFloatBitPrecision(precision, MinY, MaxY), MinY, MaxY);
            float z = buffer.ReadFloat(BitArrayIO.GetFloatBitPrecision(precision, MinZ, MaxZ), MinZ, MaxZ);
            return new Vector3(x, y, z);
        }

        public void WriteResPointId(BitBuffer buffer, int id)
        {
            buffer.WriteInt(id, resPointBits);
        }

        public int ReadResPointId(BitBuffer buffer)
        {
            return buffer.ReadInt(resPointBits);
        }
    }
}
