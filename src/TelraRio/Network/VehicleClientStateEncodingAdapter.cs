/*
 * Encodes a client's vehicle input as the vehicle id, steer and throttle, each in 5 bits over
 * -1..1, and an 8-bit update counter. ReadFrom creates a new VehicleInput and reads the fields in
 * the same order.
 */
using Assets.Network.BitUtils;

namespace TelraRio.Network
{
    public class VehicleClientStateEncodingAdapter : BaseEncodingAdapter<VehicleClientState>
    {

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as VehicleClientState;
            if (state == null)
            {
                return;
            }
            IdManager.WriteId(buffer, state.Id);

            // Steer and throttle are not clamped before writing, so values outside -1..1 rely on
            // how WriteFloat handles out-of-range input.
            buffer.WriteFloat(state.VehicleInput.Steer, 5, -1, 1);
            buffer.WriteFloat(state.VehicleInput.Throttle, 5, -1, 1);
            // The counter uses 8 bits over 0..255 and is cast back to byte on read.
            buffer.WriteInt(state.Increment, 8, 0, 255);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new VehicleClientState();
            state.Id = IdManager.ReadId(buffer);
            state.VehicleInput = new global::TelraRio.Vehicle.VehicleInput()
            {
                Steer = buffer.ReadFloat(5, -1, 1, true),
                Throttle = buffer.ReadFloat(5, -1, 1, true)
            };
            state.Increment = (byte)buffer.ReadInt(8, 0, 255);

            return state;
        }

        public override byte GetAdapterId() => AdapterId;

        /// <summary>
        /// The default has zero input, and the VehicleInput object is always present.
        /// </summary>
        public override IEncodable GetDefaultStateEntity() => new VehicleClientState()
        {
            Id = 0,
            Increment = 0,
            VehicleInput = new global::TelraRio.Vehicle.VehicleInput()
            {
                Steer = 0f,
                Throttle = 0f
            }
        };
    }

}
