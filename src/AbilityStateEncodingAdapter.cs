/*
 * Converts AbilityState objects to and from a bit buffer for network transfer. WriteTo and
 * ReadFrom handle the fields in the same order (id, normalized time, use flag, increment, ability
 * enum), and the reader depends on that order to decode the stream. Reordering or adding a field
 * on one side alone would misread every field after it.
 */
using TelraRio.Network;
using TelraRio.Character;

public class AbilityStateEncodingAdapter : BaseEncodingAdapter<AbilityState>
{
    public override byte GetAdapterId()
    {
        return AdapterId;
    }

    public override void WriteTo(Assets.Network.BitUtils.BitBuffer buffer, IEncodable encodable)
    {
        // An input that is null or not an AbilityState returns before any bits are written, so
        // nothing is added to the buffer.
        var stateEntity = encodable as AbilityState;
        if (null == stateEntity)
        {
            return;
        }

        IdManager.WriteId(buffer, stateEntity.Id);
        // The time is written using the 0 to 1 range and the argument 4; ReadFrom passes the same
        // 4, 0 and 1, and the two calls must keep matching.
        buffer.WriteFloat(stateEntity.AbilityNormolizedTime, 4, 0f, 1f);
        buffer.WriteBool(stateEntity.IsUse);
        buffer.WriteByte(stateEntity.Increment);
        buffer.WriteEnum<AbilityList>(stateEntity.AbilityName);
    }

    public override IEncodable ReadFrom(Assets.Network.BitUtils.BitBuffer buffer)
    {

        AbilityState state = new AbilityState();

        state.Id = IdManager.ReadId(buffer);
        state.AbilityNormolizedTime = buffer.ReadFloat(4, 0f, 1f, true);
        state.IsUse = buffer.ReadBool();
        state.Increment = buffer.ReadByte();
        state.AbilityName = buffer.ReadEnum<AbilityList>();

        return state;
    }

    public override IEncodable GetDefaultStateEntity()
    {
        return new AbilityState();
    }
}
