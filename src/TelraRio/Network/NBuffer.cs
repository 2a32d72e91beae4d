/*
 * Collects encodable messages for one outgoing packet and tracks their total encoded size in
 * BitesCount, plus an optional count per type. Add keeps only the most current of comparable
 * IActualizable messages. WriteTo serializes the list in order into a BitBuffer, and Clear resets
 * the list, size and counts so the buffer can be reused.
 */
namespace TelraRio.Network
{
    using System;
    using System.Collections.Generic;

    using Assets.Network.BitUtils;

    using global::Network.NetworkStats;

    public class NBuffer
    {
        private readonly List<IEncodable> entityList = new List<IEncodable>();

        private readonly Dictionary<Type, int> entityTypeStats = new Dictionary<Type, int>();

        private List<Type> types;

        public int BitesCount;

        private bool gatherEntityTypeStat;

        public NBuffer()
        {
            // Stats are gathered only if enabled at construction; every encodable type then gets a
            // zero entry, so the counting in Add always finds its key.
            this.gatherEntityTypeStat = NetworkStatsManager.Instance.GatherEntityTypeSats;
            if (this.gatherEntityTypeStat)
            {
                for (var i = 0; i < EncodingAdapterHelper.Instance.GetEncodableTypes().Count; i++)
                {
                    var t = EncodingAdapterHelper.Instance.GetEncodableTypes()[i];
                    this.entityTypeStats.Add(t, 0);
                }
            }

            this.types = EncodingAdapterHelper.Instance.GetEncodableTypes();
        }

        public int MessageCount => this.entityList.Count;

        public int GetMessageCount()
        {
            return this.entityList.Count;
        }

        public Dictionary<Type, int> GetEntityStats()
        {
            return this.entityTypeStats;
        }

        public bool Add(IEncodable entity)
        {
            // For actualizable messages, the first comparable one already queued decides. If that
            // one is not more current, the new one replaces it at the end of the list; otherwise
            // the new one is rejected and false is returned.
            if (entity is IActualizable iActual)
            {
                for (var i = 0; i < this.entityList.Count; i++)
                {
                    if (this.entityList[i] is IActualizable ia && ia.IsComparableWith(iActual))
                    {
                        if (!ia.IsMoreActualThan(iActual))
                        {
                            this.entityList.RemoveAt(i);
                            this.entityList.Add(entity);
                            return true;
                        }

                        return false;
                    }
                }
            }

            this.entityList.Add(entity);
            // Size is looked up per type from the encoder, not measured per instance.
            this.BitesCount += DataEncoder.Instance.GetEncodedSize(entity.GetType());
            if (this.gatherEntityTypeStat)
            {
                this.entityTypeStats[entity.GetType()] = this.entityTypeStats[entity.GetType()] + 1;
            }

            return true;
        }

        public void WriteTo(BitBuffer buffer)
        {
            for (var i = 0; i < this.entityList.Count; i++)
            {
                var entity = this.entityList[i];
                DataEncoder.Instance.WriteTo(buffer, entity);
            }
        }

        public void Clear()
        {
            if (this.gatherEntityTypeStat)
            {
                // Counts are zeroed in place rather than removed, so every key is still there for
                // the next round.
                for (var i = 0; i < this.types.Count; i++)
                {
                    this.entityTypeStats[this.types[i]] = 0;
                }
            }

            this.entityList.Clear();
            this.BitesCount = 0;
        }
    }
}
