/*
 * Accumulates one channel's traffic between checkouts: payload bytes sent and received, the same
 * bytes plus a fixed per-buffer overhead, and per-type counts when enabled. Each buffer reported
 * through BufferWasSend or BufferWasRecieved adds to these counters. CheckoutCurrentNetworkStats
 * copies them into a CurrentNetworkStats snapshot and then calls Clear to zero them for the next
 * period. The type list and whether per-type counts are gathered are read once at construction,
 * from the stats manager and the encoding helper.
 */
using System;
using System.Collections.Generic;

namespace Network.NetworkStats
{
    public class NChannelStats
    {
        public int byteRecieved { get; private set; }
        public int byteSend { get; private set; }
        public int trueByteRecieved { get; private set; }
        public int trueByteSend { get; private set; }

        /// <summary>
        /// Fixed list of encodable types taken at construction. Both dictionaries are keyed by
        /// exactly these types and start at 0.
        /// </summary>
        private readonly List<Type> types;
        private readonly bool GatherEntityTypeStats;

        public Dictionary<Type, int> recievedEntityTypeStats = new Dictionary<Type, int>();
        public Dictionary<Type, int> sendEntityTypeStats = new Dictionary<Type, int>();

        public NChannelStats()
        {
            GatherEntityTypeStats = NetworkStatsManager.Instance.GatherEntityTypeSats;

            types = EncodingAdapterHelper.Instance.GetEncodableTypes();

            for (int i = 0; i < types.Count; ++i)
            {
                sendEntityTypeStats.Add(types[i], 0);
                recievedEntityTypeStats.Add(types[i], 0);
            }
        }

        /// <summary>
        /// целый пакет как бы
        /// без хэдера
        /// </summary>
        public int fullTraffic { get { return byteRecieved + byteSend; } }

        /// <summary>
        /// траффик с хэдерами
        /// </summary>
        public int trueFullTraffic { get { return trueByteRecieved + trueByteSend; } }

        public void BufferWasSend(NetworkBufferStats stats)
        {
            if (GatherEntityTypeStats)
            {
                for (int i = 0; i < types.Count; ++i)
                {
                    // Expects the buffer's per-type stats to have an entry for every type in this
                    // list.
                    sendEntityTypeStats[types[i]] += stats.EntityTypeStats[types[i]];
                }
            }
            byteSend += stats.BytesCount;
            trueByteSend += stats.BytesCount + 49; // заголовок и таймстэмп на буфер 49 байт
            trueByteSend += (stats.MessageCount - 1) * 0;
        }
        public void BufferWasRecieved(NetworkBufferStats stats)
        {
            if (GatherEntityTypeStats)
            {
                for (int i = 0; i < types.Count; ++i)
                {
                    recievedEntityTypeStats[types[i]] += stats.EntityTypeStats[types[i]];
                }
            }
            byteRecieved += stats.BytesCount;
            trueByteRecieved += stats.BytesCount + 49;// заголовок и таймстэмп на буфер
            trueByteRecieved += (stats.MessageCount - 1) * 0;
        }

        public CurrentNetworkStats CheckoutCurrentNetworkStats()
        {
            // The dictionaries are copied so that Clear, which zeroes the live ones, does not
            // change the returned snapshot.
            CurrentNetworkStats stats = new CurrentNetworkStats()
            {
                CurrentSendSpeed = byteSend,
                CurrentRecievedSpeed = byteRecieved,
                CurrentRealSendSpeed = trueByteSend,
                CurrentRealRecievedSpeed = trueByteRecieved,
                SendEntityTypeStats = new Dictionary<Type, int>(sendEntityTypeStats),
                RecievedEntityTypeStats = new Dictionary<Type, int>(recievedEntityTypeStats)
            };

            Clear();
            return stats;
        }

        public void Clear()
        {
            // Per-type counters are reset only while gathering is on. When it is off they stay at
            // their initial zero, because the buffer methods never add to them.
            if (GatherEntityTypeStats)
            {
                for (int i = 0; i < types.Count; ++i)
                {
                    if (!sendEntityTypeStats.ContainsKey(types[i]) || !recievedEntityTypeStats.ContainsKey(types[i]))
                        throw new Exception("NetworkStatsManager: Unknown encodable type");

                    sendEntityTypeStats[types[i]] = 0;
                    recievedEntityTypeStats[types[i]] = 0;
                }
            }

            byteRecieved = 0;
            byteSend = 0;
            trueByteRecieved = 0;
            trueByteSend = 0;
        }
    }
}
