/*
 * Converts a round's state to and from a bit buffer as three fields: the round state enum, a
 * quantized round time and a rewards flag. WriteTo and ReadFrom must keep the same field order and
 * use the same minTime, maxTime and precision from EncodingHelperManager.Instance. If the object
 * passed to WriteTo is not a RoundInfoState, nothing is written.
 */
using Assets.Network.BitUtils;
using TelraRio.Network;

namespace Assets.Network.Encode.Adapters
{
    public class RoundStateEncodingAdapter : BaseEncodingAdapter<RoundInfoState>
    {
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            if (!(encodable is RoundInfoState roundInfo))
            {
                return;
            }
            buffer.WriteEnum(roundInfo.roundState);
            // The time is clamped to minTime..maxTime before it is quantized, so a time outside
            // the range is sent as the nearest bound. The reader decodes with the same three
            // settings.
            buffer.WriteFloat(UnityEngine.Mathf.Clamp(roundInfo.roundTime, EncodingHelperManager.Instance.minTime, EncodingHelperManager.Instance.maxTime), EncodingHelperManager.Instance.precision, EncodingHelperManager.Instance.minTime, EncodingHelperManager.Instance.maxTime);
            buffer.WriteBool(roundInfo.rewardsLoadToDataServer);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            RoundInfoState roundInfo = new RoundInfoState();
            roundInfo.roundState = buffer.ReadEnum<RoundState>();
            roundInfo.roundTime = buffer.ReadFloat(EncodingHelperManager.Instance.precision, EncodingHelperManager.Instance.minTime, EncodingHelperManager.Instance.maxTime, false);
            roundInfo.rewardsLoadToDataServer = buffer.ReadBool();
            return roundInfo;
        }

        public override byte GetAdapterId() => AdapterId;

        /// <summary>
        /// The default is a round about to start with time 0. rewardsLoadToDataServer keeps its
        /// type default.
        /// </summary>
        public override IEncodable GetDefaultStateEntity() => new RoundInfoState()
        {
            roundState = RoundState.AboutToStart,
            roundTime = 0
        };
    }
}
