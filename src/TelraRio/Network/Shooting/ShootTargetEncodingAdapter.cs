/*
 * Encodes a shot that hit a target. The layout is the shot-miss fields, then the target id, a shot
 * time limited to 0..NetworkShootManager.PositionsLifeTime, a hit position with each axis in
 * -10..10, and a headshot flag. The static WriteShootTarget and ReadShootTarget are shared with
 * ShootHitEncodingAdapter. The bit count for the shot time is computed once and cached in a static
 * field, so it must be fixed before the first encode or decode.
 */
using Assets.Network.BitUtils;

namespace TelraRio.Network.Shooting
{
    public class ShootTargetEncodingAdapter : BaseEncodingAdapter<ShootTargetState>
    {
        /// <summary>
        /// -1 marks the value as not yet computed. Any value of zero or more is treated as cached.
        /// </summary>
        private static int shootTimeBitPrecision = -1;
        public static int ShootTimeBitPrecision
        {
            get
            {
                if (shootTimeBitPrecision < 0)
                {
                    // The bit count needed for a 0.01 step over 0..PositionsLifeTime. Later
                    // changes to PositionsLifeTime do not update the cached bit count.
                    shootTimeBitPrecision = global::Network.BitUtils.BitData.GetFloatBitPrecision(0.01f, 0f, NetworkShootManager.PositionsLifeTime);
                }
                return shootTimeBitPrecision;
            }
        }

        public static void WriteShootTarget(BitBuffer buffer, ShootTargetState shootTarget)
        {
            ShootMissEncodingAdapter.WriteNStateShootMiss(buffer, shootTarget);
            IdManager.WriteId(buffer, (ushort)shootTarget.TargetId);
            // Clamping keeps the time inside the range the bit count was sized for. A time beyond
            // PositionsLifeTime is sent as PositionsLifeTime.
            buffer.WriteFloat(UnityEngine.Mathf.Clamp(shootTarget.ShootTime, 0, NetworkShootManager.PositionsLifeTime), ShootTimeBitPrecision, 0, NetworkShootManager.PositionsLifeTime);
            // Each axis gets 11 bits over -10..10. The value is not clamped here, and the reader
            // uses the same bits and range.
            buffer.WriteVector3(shootTarget.HitPosition, 11, -10, 10, global::Network.BitUtils.EncodeAngleAxis.XYZ);
            buffer.WriteBool(shootTarget.IsHeadShot);
        }
        public static ShootTargetState ReadShootTarget(BitBuffer buffer)
        {
            // The miss part must be read first because it was written first.
            var shootMiss = ShootMissEncodingAdapter.ReadNstateShootMiss(buffer);
            return new ShootTargetState(shootMiss)
            {
                TargetId = IdManager.ReadId(buffer),
                ShootTime = buffer.ReadFloat(ShootTimeBitPrecision, 0, NetworkShootManager.PositionsLifeTime, false),
                HitPosition = buffer.ReadVector3(11, -10, 10, global::Network.BitUtils.EncodeAngleAxis.XYZ, false),
                IsHeadShot = buffer.ReadBool(),
            };
        }
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            if (!(encodable is ShootTargetState shootTarget))
            {
                return;
            }

            WriteShootTarget(buffer, shootTarget);

        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            return ReadShootTarget(buffer);
        }

        public override byte GetAdapterId() => AdapterId;

        /// <summary>
        /// Same default as the hit adapter. IsHeadShot and TracerType keep their type defaults.
        /// </summary>
        public override IEncodable GetDefaultStateEntity()
        {
            return new ShootTargetState
            {
                TargetId = 0,
                ShootTime = 0,
                ShootOwnerId = 0,
                ShootPosition = UnityEngine.Vector3.zero,
                ShootDirection = UnityEngine.Vector3.one,
                HitPosition = UnityEngine.Vector3.zero,
            };
        }
        
    }
}
