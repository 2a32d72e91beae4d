/*
 * Serializes a frag record (killer id, frag id and head-shot flag) into a BitBuffer and rebuilds
 * it. ReadFrom takes the values back in exactly the order WriteTo writes them, so any new field
 * must go into both methods at the same position.
 */
using Assets.Network.BitUtils;

using TelraRio.Network;

namespace Assets.Network.Encode.Adapters
{
    /// <summary>
    /// Адаптер для кодирования/декодирования фрага.
    /// </summary>
    public class FragEncodingAdapter : BaseEncodingAdapter<FragState>
    {
        #region BaseEncodingAdapter<FragState> overrides

        /// <See cref="BaseEncodingAdapter.GetAdapterId"/>
        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        /// <See cref="BaseEncodingAdapter.WriteTo(BitBuffer,IEncodable)"/>
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            FragState state = encodable as FragState;
            // A null argument, or one that is not a FragState, writes nothing at all, so no bits
            // are produced for that call.
            if (state == null)
            {
                return;
            }

            IdManager.WriteId(buffer, state.KillerId);
            IdManager.WriteId(buffer, state.FragId);
            buffer.WriteBool(state.IsHeadShot);
        }

        /// <See cref="BaseEncodingAdapter.ReadFrom(BitBuffer)"/>
        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new FragState();

            state.KillerId = IdManager.ReadId(buffer);
            state.FragId = IdManager.ReadId(buffer);
            state.IsHeadShot = buffer.ReadBool();

            return state;
        }

        /// <See cref="BaseEncodingAdapter.GetDefaultStateEntity()"/>
        public override IEncodable GetDefaultStateEntity()
        {
            return new FragState();
        }
        #endregion
    }
}
