/*
 * Encodes a ShootHitState using exactly the layout of ShootTargetEncodingAdapter. The reader wraps
 * the decoded ShootTargetState in a new ShootHitState, so any change to the target layout changes
 * hits as well.
 */
using Assets.Network.BitUtils;

namespace TelraRio.Network.Shooting
{
    public class ShootHitEncodingAdapter : BaseEncodingAdapter<ShootHitState>
    {
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            if (!(encodable is ShootHitState shootHit))
            {
                return;
            }

            ShootTargetEncodingAdapter.WriteShootTarget(buffer, shootHit);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            return new ShootHitState(ShootTargetEncodingAdapter.ReadShootTarget(buffer));
        }

        public override byte GetAdapterId() => AdapterId;

        public override IEncodable GetDefaultStateEntity()
        {
            // The default uses Vector3.one as the direction and zero for everything else.
            // IsHeadShot and TracerType keep their type defaults.
            return new ShootHitState()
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
