/*
 * Serializes a VehicleState to and from a BitBuffer as a fixed sequence of fields; ReadFrom must
 * consume them in exactly the order, bit counts and ranges WriteTo uses, or every later field is
 * misread. Each float is clamped to its range before writing, so an out-of-range value is sent as
 * the nearest bound: an x velocity of 70 arrives as 56.
 */
using Assets.Network.BitUtils;
using Network.BitUtils;
using TelraRio.Vehicle;
using UnityEngine;

namespace TelraRio.Network
{
    /// <summary>
    /// The server's full vehicle snapshot; velocity and input near zero decode as exactly zero.
    /// </summary>
    public class VehicleStateEncodingAdapter : BaseEncodingAdapter<VehicleState>
    {
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as VehicleState;
            // A null or wrong-typed entity writes nothing.
            if (state == null)
            {
                return;
            }
            IdManager.WriteId(buffer, state.Id);
            EncodingHelperManager.Instance.WritePosition(buffer, state.Position, 0.1f);
            buffer.WriteQuaternionWithAngle(state.Rotation, 0.5f, EncodeAngleAxis.XYZ);
            buffer.WriteFloat(Mathf.Clamp(state.Velocity.x, -56, 56), 11, -56, 56);
            buffer.WriteFloat(Mathf.Clamp(state.Velocity.y, -15, 15), 9, -15, 15);
            buffer.WriteFloat(Mathf.Clamp(state.Velocity.z, -50, 50), 10, -50, 50);
            // Increment is a byte, so its whole 0..255 range fits the 8 bits without clamping.
            buffer.WriteInt(state.Increment, 8, 0, 255);
            buffer.WriteFloat(Mathf.Clamp(state.VehicleInput.Steer, -1, 1), 5, -1, 1);
            buffer.WriteFloat(Mathf.Clamp(state.VehicleInput.Throttle, -1, 1), 5, -1, 1);
            buffer.WriteEnum(state.VehicleControllerType);
            buffer.WriteFloat(Mathf.Clamp(state.VehicleHP, 0, 1000), 14, 0, 1000);
            buffer.WriteBool(state.IsDead);
            IdManager.WriteId(buffer, state.DriverId);
            buffer.WriteFloat(Mathf.Clamp(state.DriverHP, 0, 1000), 14, 0, 1000);
            buffer.WriteBool(state.DriverIsPlayer);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new VehicleState();
            state.Id = IdManager.ReadId(buffer);
            state.Position = EncodingHelperManager.Instance.ReadPosition(buffer, 0.1f);
            state.Rotation = buffer.ReadQuaternionWithAngle(0.5f, EncodeAngleAxis.XYZ);
            // The axes are read x, y, z with the same 11, 9 and 10 bits and the same ranges they
            // were written with.
            state.Velocity = new Vector3(buffer.ReadFloat(11, -56, 56, true), buffer.ReadFloat(9, -15, 15, true), buffer.ReadFloat(10, -50, 50, true));
            state.Increment = (byte)buffer.ReadInt(8, 0, 255);
            state.VehicleInput = new VehicleInput()
            {
                Steer = buffer.ReadFloat(5, -1, 1, true),
                Throttle = buffer.ReadFloat(5, -1, 1, true)
            };
            state.VehicleControllerType = buffer.ReadEnum<VehiclesManager.VehicleControllerType>();
            state.VehicleHP = buffer.ReadFloat(14, 0, 1000, true);
            state.IsDead = buffer.ReadBool();
            state.DriverId = IdManager.ReadId(buffer);
            state.DriverHP = buffer.ReadFloat(14, 0, 1000, true);
            state.DriverIsPlayer = buffer.ReadBool();
            return state;
        }

        public override byte GetAdapterId() => AdapterId;

        /// <summary>
        /// Rotation is set to identity because a default Quaternion is all zeros, which is not a
        /// valid rotation, and VehicleInput is created so readers of Steer and Throttle do not hit
        /// null.
        /// </summary>
        public override IEncodable GetDefaultStateEntity() => new VehicleState()
        {
            Rotation = Quaternion.identity,
            VehicleInput = new VehicleInput()
        };
    }
}
