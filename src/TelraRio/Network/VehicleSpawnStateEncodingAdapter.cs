/*
 * Encodes a vehicle spawn as the vehicle id, type, material index, dummy driver index and driver
 * id. ReadFrom reads the fields back in the same order, with the same bit widths and ranges, and
 * casts each to its field type.
 */
using Assets.Network.BitUtils;

namespace TelraRio.Network
{
    public class VehicleSpawnStateEncodingAdapter : BaseEncodingAdapter<VehicleSpawnState>
    {

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as VehicleSpawnState;
            if (state == null)
            {
                return;
            }
            IdManager.WriteId(buffer, state.Id);
            // The vehicle type is sent as an int in 5 bits over 0..31, so enum values must stay in
            // that range.
            buffer.WriteInt((int)state.VehicleType, 5, 0, 31);
            // The material index allows -1 and uses 3 bits over -1..6.
            buffer.WriteInt(state.VehicleMaterialIndex, 3, -1, 6);
            // The dummy driver index uses 5 bits over 0..31, and the reader casts it to ushort.
            buffer.WriteInt(state.DummyDriverIndex, 5, 0, 31);
            IdManager.WriteId(buffer, state.DriverId);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new VehicleSpawnState();
            state.Id = IdManager.ReadId(buffer);
            state.VehicleType = (global::TelraRio.Vehicle.VehicleList)buffer.ReadInt(5, 0, 31);
            state.VehicleMaterialIndex = buffer.ReadInt(3, -1, 6);
            state.DummyDriverIndex = (ushort)buffer.ReadInt(5, 0, 31);
            state.DriverId = IdManager.ReadId(buffer);
            return state;
        }

        public override byte GetAdapterId() => AdapterId;

        /// <summary>
        /// The default is VehicleList.None, with every index and id set to 0.
        /// </summary>
        public override IEncodable GetDefaultStateEntity() => new VehicleSpawnState()
        {
            Id = 0,
            VehicleType = global::TelraRio.Vehicle.VehicleList.None,
            VehicleMaterialIndex = 0,
            DummyDriverIndex = 0,
            DriverId = 0
        };
    }

}
