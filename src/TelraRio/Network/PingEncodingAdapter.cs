/*
 * Encodes a ping as an indicator byte followed by a server time value, read back in the same order
 * into a new NStatePing. The time field takes its bit count from
 * ShootTargetEncodingAdapter.ShootTimeBitPrecision and its upper bound from
 * NetworkShootManager.PositionsLifeTime, so changing either constant changes this format too. A
 * null encodable writes nothing.
 */
using Assets.Network.BitUtils;
using TelraRio.Network.NState;

namespace TelraRio.Network
{
    public class PingEncodingAdapter : BaseEncodingAdapter<NStatePing>
    {
        public PingEncodingAdapter() {}
        
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            if (encodable == null)
            {
                return;
            }

            var state = encodable as NStatePing;
            // IncrementalIndicator is cast to byte, which keeps only its low 8 bits.
            buffer.WriteByte((byte) state.IncrementalIndicator);
			buffer.WriteFloat(state.ServerTimeIncrement, 
	            bits : Shooting.ShootTargetEncodingAdapter.ShootTimeBitPrecision, min : 0.0f,  max:  Shooting.NetworkShootManager.PositionsLifeTime);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new NStatePing();
            state.IncrementalIndicator = buffer.ReadByte();
			state.ServerTimeIncrement = buffer.ReadFloat(bits: Shooting.ShootTargetEncodingAdapter.ShootTimeBitPrecision, min: 0.0f, max: Shooting.NetworkShootManager.PositionsLifeTime, isRoundNull : false);
            return state;
        }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            var state = new NStatePing();
            state.IncrementalIndicator = 0;
            state.ServerTimeIncrement = 0.0f;
            return state;
        }
    }
}
