/*
 * Encodes a projectile shot as the shared shot-miss fields, followed by a temporary id and a
 * grenade flag. ReadFrom decodes the miss part first and builds the projectile state from it, then
 * fills in the two extra fields in the same order they were written.
 */
using Assets.Network.BitUtils;

namespace TelraRio.Network.Shooting
{
    public class ShootProjectileEncodingAdapter : BaseEncodingAdapter<ShootProjectileState>
    {
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            if (!(encodable is ShootProjectileState state))
            {
                return;
            }

            ShootMissEncodingAdapter.WriteNStateShootMiss(buffer, state);
            // TempId is written through the id encoder, and the reader casts it back to byte.
            IdManager.WriteId(buffer, state.TempId);
            buffer.WriteBool(state.IsGrenade);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            return new ShootProjectileState(ShootMissEncodingAdapter.ReadNstateShootMiss(buffer))
            {
                TempId = (byte)IdManager.ReadId(buffer),
                IsGrenade = buffer.ReadBool()
            };
        }

        public override byte GetAdapterId() => AdapterId;

        public override IEncodable GetDefaultStateEntity()
        {
            // The default leaves IsGrenade false and TracerType at its type default.
            return new ShootProjectileState
            {
                TempId = 0,
                ShootOwnerId = 0,
                ShootPosition = UnityEngine.Vector3.zero,
                ShootDirection = UnityEngine.Vector3.one,
            };
        }
    }
}
