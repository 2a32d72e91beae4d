/*
 * Serializes a projectile: id, counter, position, rotation, velocity, kind, a temporary id and a
 * detonation time, read back in the same order. Position goes through EncodingHelperManager with
 * the shared PositionPrecision. Velocity is bounded by BallisticProjectile.MaxProjectileVelocity
 * on both sides. DetonateTime is clamped into 0..1 before it is written in 4 bits. The default
 * state is a Launcher projectile at rest at the origin.
 */
using Assets.Network.BitUtils;
using TelraRio.Weapon;
using UnityEngine;

namespace TelraRio.Network
{
    public class ProjectileEncodingAdapter : BaseEncodingAdapter<ProjectileState>
    {
        /// <summary>
        /// Both WritePosition and ReadPosition use this value, so changing it alters writing and
        /// reading together.
        /// </summary>
        private const float PositionPrecision = 0.05f;
        public ProjectileEncodingAdapter()
        {
        }

        #region Encoding
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = (ProjectileState) encodable;
            IdManager.WriteId(buffer, state.Id);
            buffer.WriteInt(state.Increment, bits: 8, min: 0, max: 255);
            EncodingHelperManager.Instance.WritePosition(buffer, state.Position, precision: PositionPrecision);
            // Rotation precision is 2 here, coarser than the 1.0 used for physics objects.
            buffer.WriteQuaternionWithAngle(state.Rotation, precision: 2f, 
                 axis : global::Network.BitUtils.EncodeAngleAxis.XYZ);
            // Velocity takes 12 bits per axis, bounded by MaxProjectileVelocity on both sides.
            buffer.WriteVector3(state.Velocity, bits: 12, 
                min: -BallisticProjectile.MaxProjectileVelocity, max: BallisticProjectile.MaxProjectileVelocity,
                axis : global::Network.BitUtils.EncodeAngleAxis.XYZ);
            buffer.WriteEnum<Projectile.Kind>(state.Kind);
            // TempId goes through IdManager.WriteId and is cast to byte when it is read back.
            IdManager.WriteId(buffer, state.TempId);
            
            // A detonation time of 1.7 is written as 1.0 and -0.2 as 0.0; 4 bits give at most 16
            // distinct values.
            buffer.WriteFloat(Mathf.Clamp(state.DetonateTime, 0.0f, 1.0f), 
                bits : 4, min : 0.0f, max : 1.0f);
        }

        #endregion

        #region Decoding

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new ProjectileState();
            state.Id = IdManager.ReadId(buffer);
            state.Increment = (byte)buffer.ReadInt(bits: 8, min: 0, max: 255);
            state.Position = EncodingHelperManager.Instance.ReadPosition(buffer, PositionPrecision);
            state.Rotation = buffer.ReadQuaternionWithAngle(precision: 2f, 
                axis : global::Network.BitUtils.EncodeAngleAxis.XYZ);
            state.Velocity = 
                buffer.ReadVector3(bits: 12, min: -BallisticProjectile.MaxProjectileVelocity, max: BallisticProjectile.MaxProjectileVelocity, 
                axis : global::Network.BitUtils.EncodeAngleAxis.XYZ, isRoundNull: true);
            state.Kind =buffer.ReadEnum<Projectile.Kind>();
            state.TempId = (byte)IdManager.ReadId(buffer);
            state.DetonateTime = 
                buffer.ReadFloat(bits : 4, min : 0.0f, max : 1.0f, 
                    isRoundNull : true);
            return state;
        }
        #endregion

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            var state = new ProjectileState();
            state.Id = 0;
            state.Position = Vector3.zero;
            state.Rotation = Quaternion.identity;
            state.Velocity = Vector3.zero;
            state.AngularVelocity = Vector3.zero;
            state.Increment = 0;
            state.TempId = 0;
            // Kind defaults to Launcher; AngularVelocity is set here but is not sent.
            state.Kind = Projectile.Kind.Launcher;
            return state;
        }

        
    }
    
}
