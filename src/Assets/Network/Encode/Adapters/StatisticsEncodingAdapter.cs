/*
 * Encodes per-player frag and death counts into a block sized by MaxPlayerPerRoomEver. The writer
 * takes the union of ids from both dictionaries and writes, for each id, the id followed by two
 * FragBitsCount-bit counts. It then pads with false bits. The reader reads at most that many
 * entries and stops at the first id of 0, skipping the rest of the padding.
 */
using Assets.Network.BitUtils;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Network.Encode.Adapters
{
    using TelraRio.Network;

    public class StatisticsEncodingAdapter : BaseEncodingAdapter<StatisticState>
    {
        private const int FragBitsCount = 10;

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as StatisticState;
            if (state == null)
            {
                return;
            }

            var ids = state.Frags.Keys.ToList().Union(state.Deaths.Keys.ToList()).ToList();
            // The counter starts at 1 and is pre-incremented, so the loop breaks after the max-th
            // entry. With a max of 2, the first id brings it to 2 and the loop goes on; the second
            // brings it to 3 and the loop stops. At most max entries are written.
            var writtenCount = 1;
            foreach (var id in ids)
            {
                IdManager.WriteId(buffer, (ushort)id);
                buffer.WriteInt(state.Frags.ContainsKey(id) ? state.Frags[id] : 0, FragBitsCount);
                buffer.WriteInt(state.Deaths.ContainsKey(id) ? state.Deaths[id] : 0, FragBitsCount);
                if (++writtenCount > GetMaxPlayer())
                {
                    break;
                }
            }

            // Each unused slot is counted as 28 bits of false. The reader relies on this: after
            // reading an id of 0 it skips 20 bits for that slot and 28 bits for each slot still
            // left.
            buffer.WriteBool(false, System.Math.Max(0, GetMaxPlayer() - ids.Count()) * 28);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var frags = new Dictionary<int, int>();
            var deaths = new Dictionary<int, int>();

            // For example, with a max of 4 and two entries, two full entries are read. The third
            // slot yields id 0, so the reader skips 20 bits and then (4 - 1 - 2) * 28 = 28 bits.
            for (int i = 0; i < GetMaxPlayer(); i++)
            {
                ushort id = IdManager.ReadId(buffer);
                if (id == 0)
                {
                    buffer.ReadVoid(20);
                    buffer.ReadVoid((GetMaxPlayer() - 1 - i) * 28);
                    break;
                }
                // Dictionary.Add throws on a duplicate key. The writer's Union never repeats an
                // id.
                frags.Add(id, buffer.ReadInt(FragBitsCount));
                deaths.Add(id, buffer.ReadInt(FragBitsCount));
            }

            return new TelraRio.Network.StatisticState
            {
                Frags = frags,
                Deaths = deaths
            };
        }

        /// <summary>
        /// Read on every call. Writer and reader must see the same value, or the padding and the
        /// loop bounds will not line up.
        /// </summary>
        private int GetMaxPlayer() => EncodingHelperManager.Instance.CustomNetworkManager.MaxPlayerPerRoomEver;

        public override byte GetAdapterId() => AdapterId;

        public override IEncodable GetDefaultStateEntity() => new TelraRio.Network.StatisticState();
    }

}
