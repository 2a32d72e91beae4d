/*
 * Tracks one client's traffic on the reliable and unreliable channels against a per-period quota.
 * Buffers are routed by channel to one of two NChannelStats. GetRemainingTraffic subtracts both
 * channels' payload bytes from the base quota plus a carry-over. CheckoutStats turns what is left
 * into the next carry-over, then snapshots and resets both channels.
 */
using TelraRio.Network;
using UnityEngine;

namespace Network.NetworkStats
{
    public class NClientTraffic
    {
        public readonly ClientId client;

        private readonly NChannelStats reliableStats = new NChannelStats();
        private readonly NChannelStats unreliableStats = new NChannelStats();

        public int extraQuota;
        private int maxQuota;

        public NClientTraffic(ClientId client)
        {
            this.client = client;
            maxQuota = NetworkStatsManager.Instance.MaxTrafficPerSecond;
        }
        public int GetCurrentTraffic()
        {
            return reliableStats.fullTraffic + unreliableStats.fullTraffic;
        }

        public int GetRemainingTraffic()
        {
            return maxQuota + extraQuota - GetCurrentTraffic();
        }

        public void CheckoutStats(out CurrentNetworkStats reliable, out CurrentNetworkStats unreliable)
        {
            int remainingTraffic = GetRemainingTraffic();
            // The carry-over is clamped to half the quota either way. With a quota of 1000 and
            // 1300 bytes used, remaining is -300 and the next period gets 700. An idle period's
            // 1000 is capped at +500. This must run before the checkouts, which zero the counters
            // it reads.
            extraQuota = Mathf.Clamp(remainingTraffic, (-maxQuota / 2), (maxQuota / 2));

            reliable = reliableStats.CheckoutCurrentNetworkStats();
            unreliable = unreliableStats.CheckoutCurrentNetworkStats();
        }

        public void BufferWasRecieved(Channel channel, NetworkBufferStats stats)
        {
            switch (channel)
            {
                case Channel.Reliable:
                    reliableStats.BufferWasRecieved(stats);
                    break;
                case Channel.Unreliable:
                    unreliableStats.BufferWasRecieved(stats);
                    break;
            }
        }

        public void BufferWasSend(Channel channel, NetworkBufferStats stats)
        {
            switch (channel)
            {
                case Channel.Reliable:
                    reliableStats.BufferWasSend(stats);
                    break;
                case Channel.Unreliable:
                    unreliableStats.BufferWasSend(stats);
                    break;
            }
        }
    }
}
