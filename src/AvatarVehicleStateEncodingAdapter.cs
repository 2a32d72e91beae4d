/*
 * Encodes an AvatarVehicleState as avatar id, a one-byte increment, vehicle id and two flags, and
 * decodes it in the same order. The increment uses the same 8 and 0..byte.MaxValue arguments on
 * both sides.
 */
using Assets.Network.BitUtils;

using TelraRio.Network;

using Network.BitUtils;

public class AvatarVehicleStateEncodingAdapter : BaseEncodingAdapter<AvatarVehicleState>
{
    #region BaseEncodingAdapter<AvatarVehicleState> implementation

    /// <See cref="BaseEncodingAdapter.GetAdapterId"/>
    public override byte GetAdapterId()
    {
        return AdapterId;
    }

    /// <See cref="BaseEncodingAdapter.WriteTo(BitBuffer,IEncodable)"/>
    public override void WriteTo(BitBuffer buffer, IEncodable encodable)
    {
        var state = encodable as AvatarVehicleState;
        // There is no type check here: a null or differently typed argument leaves state null, and
        // this line throws NullReferenceException.
        IdManager.WriteId(buffer, state.Id);
        buffer.WriteInt(state.Increment, 8, 0, byte.MaxValue);
        IdManager.WriteId(buffer, state.VehicleId);
        buffer.WriteBool(state.Allowed);
        buffer.WriteBool(state.GetInToCar);
    }

    /// <See cref="BaseEncodingAdapter.ReadFrom(BitBuffer)"/>
    public override IEncodable ReadFrom(BitBuffer buffer)
    {
        var state = new AvatarVehicleState();
        state.Id = IdManager.ReadId(buffer);
        // The cast back to byte loses nothing, because the read range ends at byte.MaxValue.
        state.Increment = (byte)buffer.ReadInt(8, 0, byte.MaxValue);
        state.VehicleId = IdManager.ReadId(buffer);
        state.Allowed = buffer.ReadBool();
        state.GetInToCar = buffer.ReadBool();

        return state;
    }

    /// <See cref="BaseEncodingAdapter.GetDefaultStateEntity()"/>
    public override IEncodable GetDefaultStateEntity()
    {
        return new AvatarVehicleState();
    }
    #endregion
}
