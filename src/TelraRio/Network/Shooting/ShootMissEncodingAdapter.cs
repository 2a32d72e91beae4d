/*
 * Encodes a shot's owner id, origin, direction and tracer type. The static write and read methods
 * are also called by the projectile and target adapters as the first part of their own layouts.
 * Changing the order or precision here therefore changes the wire format of those states too.
 */
using Assets.Network.BitUtils;

namespace TelraRio.Network.Shooting
{
    public class ShootMissEncodingAdapter : BaseEncodingAdapter<ShootMissState>
    {

        /// <summary>
        /// Used for both writing and reading the shot origin; both sides must use the same value.
        /// </summary>
        private const float PositionPrecision = 0.005f;

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            if (!(encodable is ShootMissState shootMiss))
            {
                return;
            }

            WriteNStateShootMiss(buffer, shootMiss);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            return ReadNstateShootMiss(buffer);
        }


        public static void WriteNStateShootMiss(BitBuffer buffer, ShootMissState shootMissState)
        {
            IdManager.WriteId(buffer, (ushort)shootMissState.ShootOwnerId);
            EncodingHelperManager.Instance.WritePosition(buffer, shootMissState.ShootPosition, PositionPrecision);
            // The direction is encoded with a 0.01 angle precision, and ReadNstateShootMiss must
            // pass the same constant.
            buffer.WriteDirectionWithAngle(shootMissState.ShootDirection, 0.01f);
            buffer.WriteEnum(shootMissState.TracerType);
        }

        public static ShootMissState ReadNstateShootMiss(BitBuffer buffer)
        {
            // Fields are read in the order they are written: owner, position, direction, tracer.
            return new ShootMissState
            {
                ShootOwnerId = IdManager.ReadId(buffer),
                ShootPosition = EncodingHelperManager.Instance.ReadPosition(buffer, PositionPrecision),
                ShootDirection = buffer.ReadDirectionWithAngle(0.01f),
                TracerType = buffer.ReadEnum<TracerType>(),
            };
        }

        public override byte GetAdapterId() => AdapterId;

        /// <summary>
        /// The default direction is Vector3.one, matching the other shot adapters.
        /// </summary>
        public override IEncodable GetDefaultStateEntity()
        {
            return new ShootMissState
            {
                ShootOwnerId = 0,
                ShootPosition = UnityEngine.Vector3.zero,
                ShootDirection = UnityEngine.Vector3.one,
                TracerType = TracerType.None
            };
        }
    }
}
