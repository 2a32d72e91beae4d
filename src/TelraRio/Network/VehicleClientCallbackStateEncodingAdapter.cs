/*
 * Encodes a vehicle's state as sent back to clients. The layout covers id, position, rotation,
 * velocity, angular velocity, update counters, HP, dead and on-ground flags, and gun overheat.
 * Each velocity and angular velocity axis is clamped to its own range before quantizing, while HP
 * is written unclamped. The overheat bit count is derived from a 0.05 step over 0..1 and is
 * computed the same way in both WriteTo and ReadFrom, so the two sides agree.
 */
using Assets.Network.BitUtils;
using Network.BitUtils;
using UnityEngine;

namespace TelraRio.Network
{
    public class VehicleClientCallbackStateEncodingAdapter : BaseEncodingAdapter<VehicleClientCallbackState>
    {

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as VehicleClientCallbackState;
            if (state == null)
            {
                return;
            }
            IdManager.WriteId(buffer, state.Id);
            // The position is written at 0.1 precision through the shared helper; ReadFrom uses
            // the same precision.
            EncodingHelperManager.Instance.WritePosition(buffer, state.Position, 0.1f);
            // The rotation uses a 0.5 angle precision.
            buffer.WriteQuaternionWithAngle(state.Rotation, 0.5f, EncodeAngleAxis.XYZ);
            // Velocity ranges differ per axis: x is ±56 in 11 bits, y is ±15 in 9 bits, and z is
            // ±50 in 10 bits. A velocity of 70 on x is sent as 56.
            buffer.WriteFloat(Mathf.Clamp(state.Velocity.x, -56, 56), 11, -56, 56);
            buffer.WriteFloat(Mathf.Clamp(state.Velocity.y, -15, 15), 9, -15, 15);
            buffer.WriteFloat(Mathf.Clamp(state.Velocity.z, -50, 50), 10, -50, 50);
            // Each angular velocity axis is clamped to ±2 and sent in 9 bits.
            buffer.WriteFloat(Mathf.Clamp(state.AngularVelocity.x, -2, 2), 9, -2, 2);
            buffer.WriteFloat(Mathf.Clamp(state.AngularVelocity.y, -2, 2), 9, -2, 2);
            buffer.WriteFloat(Mathf.Clamp(state.AngularVelocity.z, -2, 2), 9, -2, 2);
            buffer.WriteInt(state.Increment, 8, 0, 255);
            // HP uses 14 bits over 0..1000 and is not clamped beforehand.
            buffer.WriteFloat(state.VehicleHP, 14, 0, 1000);
            buffer.WriteBool(state.IsDead);
            buffer.WriteBool(state.OnGround);
            // LastStateIncrement uses the same 8-bit 0..255 form as Increment, and both are cast
            // back to byte on read.
            buffer.WriteInt(state.LastStateIncrement, 8, 0, 255);
            
            // Derived rather than fixed, so changing the 0.05 step changes the bit count. ReadFrom
            // must use the same arguments.
            int precision = Assets.Network.BitUtils.BitArrayIO.GetFloatBitPrecision(0.05f, 0, 1f);
            buffer.WriteFloat(state.GunOverheat, precision, 0, 1);
            buffer.WriteBool(state.MaxOverheated);
        }
        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            int precision = Assets.Network.BitUtils.BitArrayIO.GetFloatBitPrecision(0.05f, 0, 1f);
            var state = new VehicleClientCallbackState();
            state.Id = IdManager.ReadId(buffer);
            state.Position = EncodingHelperManager.Instance.ReadPosition(buffer, 0.1f);
            state.Rotation = buffer.ReadQuaternionWithAngle(0.5f, EncodeAngleAxis.XYZ);
            state.Velocity = new Vector3()
            {
                x = buffer.ReadFloat(11, -56, 56, true),
                y = buffer.ReadFloat(9, -15, 15, true),
                z = buffer.ReadFloat(10, -50, 50, true),
            };
            state.AngularVelocity = new Vector3()
            {
                x = buffer.ReadFloat(9, -2, 2, true),
                y = buffer.ReadFloat(9, -2, 2, true),
                z = buffer.ReadFloat(9, -2, 2, true),
            };
            state.Increment = (byte)buffer.ReadInt(8, 0, 255);
            state.VehicleHP = buffer.ReadFloat(14, 0, 1000, true);
            state.IsDead = buffer.ReadBool();
            state.OnGround = buffer.ReadBool();
            state.LastStateIncrement = (byte)buffer.ReadInt(8, 0, 255);

            state.GunOverheat = buffer.ReadFloat(precision, 0, 1, true);
            state.MaxOverheated = buffer.ReadBool();
            return state;
        }

        public override byte GetAdapterId() => AdapterId;

        /// <summary>
        /// Rotation is identity and OnGround is true. MaxOverheated keeps its default of false.
        /// </summary>
        public override IEncodable GetDefaultStateEntity() => new VehicleClientCallbackState()
        {
            AngularVelocity = Vector3.zero,
            Id = 0,
            Increment = 0,
            Position = Vector3.zero,
            Rotation = Quaternion.identity,
            Velocity = Vector3.zero,
            VehicleHP = 0,
            IsDead = false,
            OnGround = true,
            LastStateIncrement = 0,
            GunOverheat = 0,
        };
    }
}
