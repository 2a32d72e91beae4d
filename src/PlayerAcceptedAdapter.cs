/*
 * Carries one flag, IsDead, for a PlayerAcceptedState. WriteTo casts the encodable and writes a
 * single bool, ReadFrom reads it back into a new state, and the default state is a plain new
 * PlayerAcceptedState.
 */
using Assets.Network.BitUtils;
using TelraRio.Network;

public class PlayerAcceptedAdapter : BaseEncodingAdapter<PlayerAcceptedState>
{
    public PlayerAcceptedAdapter()
    {
    }

    public override void WriteTo(BitBuffer buffer, IEncodable encodable)
    {
        var state = (PlayerAcceptedState) encodable;
        buffer.WriteBool(state.IsDead);
    }

    public override IEncodable ReadFrom(BitBuffer buffer)
    {
        var state = new PlayerAcceptedState();

        state.IsDead = buffer.ReadBool();

        return state;
    }

    public override byte GetAdapterId()
    {
        return AdapterId;
    }

    public override IEncodable GetDefaultStateEntity()
    {
        return new PlayerAcceptedState();
    }
}
