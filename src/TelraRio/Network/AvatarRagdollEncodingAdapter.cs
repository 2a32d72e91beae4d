/*
 * Sends an AvatarRagdollState: id, increment, WakeUp and Instantly flags, position, rotation and
 * velocity, read back in the same order. Position is written axis by axis, with its own bit count
 * and range per axis, rather than through the EncodingHelperManager position helper. ReadFrom must
 * repeat those exact numbers for each axis.
 */
using Assets.Network.BitUtils;

using Network.BitUtils;

namespace TelraRio.Network
{
    /// <summary>
    /// Адаптер для кодирования/декодирования ragdoll-а персонажа.
    /// </summary>
    public class AvatarRagdollEncodingAdapter : BaseEncodingAdapter<AvatarRagdollState>
    {
        #region BaseEncodingAdapter<AvatarRagdollState> overrides

        /// <See cref="BaseEncodingAdapter.GetAdapterId"/>
        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        /// <See cref="BaseEncodingAdapter.WriteTo(BitBuffer,IEncodable)"/>
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            // There is no type check: a null or other-typed argument throws NullReferenceException
            // on the next line.
            var state = encodable as AvatarRagdollState;
            IdManager.WriteId(buffer, state.Id);
            buffer.WriteInt(state.Increment, 8, 0, byte.MaxValue);
            buffer.WriteBool(state.WakeUp);
            buffer.WriteBool(state.Instantly);
            // x and z each get 16 bits over -1000..1000, while y gets 10 bits over the narrower,
            // uneven range -100..500. The three reads in ReadFrom use the same arguments in the
            // same x, y, z order.
            buffer.WriteFloat(state.Position.x, 16, -1000f, 1000f);
            buffer.WriteFloat(state.Position.y, 10, -100f, 500f);
            buffer.WriteFloat(state.Position.z, 16, -1000f, 1000f);
            buffer.WriteQuaternionWithAngle(state.Rotation, 1.5f, EncodeAngleAxis.XYZ);
            buffer.WriteVector3(state.Velocity, 8, -40, 40, EncodeAngleAxis.XYZ);
        }

        /// <See cref="BaseEncodingAdapter.ReadFrom(BitBuffer)"/>
        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new AvatarRagdollState();
            state.Id = IdManager.ReadId(buffer);
            state.Increment = (byte)buffer.ReadInt(8, 0, byte.MaxValue);
            state.WakeUp = buffer.ReadBool();
            state.Instantly = buffer.ReadBool();
            // Initializer assignments run in source order, so x, y and z are read in the order
            // they were written.
            state.Position = new UnityEngine.Vector3()
            {
                x = buffer.ReadFloat(16, -1000f, 1000f),
                y = buffer.ReadFloat(10, -100f, 500f),
                z = buffer.ReadFloat(16, -1000f, 1000f),
            }
            ;
            state.Rotation = buffer.ReadQuaternionWithAngle(1.5f, EncodeAngleAxis.XYZ);
            state.Velocity = buffer.ReadVector3(8, -40, 40, EncodeAngleAxis.XYZ);
            return state;
        }

        /// <See cref="BaseEncodingAdapter.GetDefaultStateEntity()"/>
        public override IEncodable GetDefaultStateEntity()
        {
            return new AvatarRagdollState();
        }
        #endregion
    }
}
