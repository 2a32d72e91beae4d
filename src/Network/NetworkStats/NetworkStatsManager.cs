/*
 * Hooks ClientManager's send and receive events to keep one NClientTraffic per client, created on
 * first use. Once a second, Update has each record check out its counters and stores the result
 * per channel, which TryGetLastSecondStats reads back. GetCurrentQuotaForClient turns the byte
 * budget into bits for one send. Init must run before traffic is counted, and it drops every
 * per-client record.
 */
using System.Collections.Generic;
using Assets.Network.BitUtils;
using TelraRio.Network;
using UnityEngine;

namespace Network.NetworkStats
{
    /// <summary>
    /// Counts each client's traffic per channel and gives each send its share of the client's bytes per
    /// second, as a bit quota.
    /// </summary>
    public class NetworkStatsManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to wake is the one that is reachable.
        /// </summary>
        public static NetworkStatsManager Instance;

        public bool GatherEntityTypeSats;
        /// <summary>
        /// Bytes a client may get per second.
        /// </summary>
        public int MaxTrafficPerSecond = 16384;

        private readonly Dictionary<ClientId, NClientTraffic> traffic = new Dictionary<ClientId, NClientTraffic>();
        private readonly Dictionary<ClientId, CurrentNetworkStats[]> lastSecond = new Dictionary<ClientId, CurrentNetworkStats[]>();
        private float nextCheckout;

        private void Awake()
        {
            Instance = this;
        }

        public void Init()
        {
            traffic.Clear();
            lastSecond.Clear();
            var clientManager = ClientManager.Instance;
            // Unsubscribing first keeps the handlers from being attached twice when Init runs
            // again.
            clientManager.RecievedBufferStatsEvent -= OnBufferRecieved;
            clientManager.SendBufferStatsEvent -= OnBufferSend;
            clientManager.RecievedBufferStatsEvent += OnBufferRecieved;
            clientManager.SendBufferStatsEvent += OnBufferSend;
        }

        public int GetCurrentQuotaForClient(ClientId client)
        {
            var clientTraffic = GetTraffic(client);
            // Example: 16384 bytes per second, extraQuota 0 and SendRate 20 give 819 per send;
            // with 500 bytes left this second the quota is 500 * BitInByte bits, and a negative
            // remainder gives 0.
            int perSend = (MaxTrafficPerSecond + clientTraffic.extraQuota) / ClientManager.Instance.SendRate;
            return Mathf.Max(0, Mathf.Min(clientTraffic.GetRemainingTraffic(), perSend)) * BitArrayIO.BitInByte;
        }

        private NClientTraffic GetTraffic(ClientId client)
        {
            // Any send or receive event, or a quota query, registers an unseen client; records are
            // cleared only by Init.
            if (!traffic.TryGetValue(client, out var clientTraffic))
            {
                clientTraffic = new NClientTraffic(client);
                traffic.Add(client, clientTraffic);
            }
            return clientTraffic;
        }

        private void OnBufferRecieved(ClientId client, int channel, NetworkBufferStats stats)
        {
            GetTraffic(client).BufferWasRecieved((Channel)channel, stats);
        }

        private void OnBufferSend(ClientId client, int channel, NetworkBufferStats stats)
        {
            GetTraffic(client).BufferWasSend((Channel)channel, stats);
        }

        private void Update()
        {
            if (Time.time < nextCheckout)
            {
                return;
            }
            // Scheduled from now rather than from the last checkout, so a slow frame shifts later
            // windows instead of catching up.
            nextCheckout = Time.time + 1f;
            foreach (var clientTraffic in traffic.Values)
            {
                clientTraffic.CheckoutStats(out var reliable, out var unreliable);
                // Stored as reliable then unreliable; TryGetLastSecondStats indexes by
                // (int)Channel, so this order must match the Channel values.
                lastSecond[clientTraffic.client] = new[] { reliable, unreliable };
            }
        }

        /// <summary>
        /// A client's traffic in the last whole second, per channel; false before its first second.
        /// </summary>
        public bool TryGetLastSecondStats(ClientId client, out CurrentNetworkStats reliable, out CurrentNetworkStats unreliable)
        {
            bool found = lastSecond.TryGetValue(client, out var stats);
            reliable = found ? stats[(int)Channel.Reliable] : default(CurrentNetworkStats);
            unreliable = found ? stats[(int)Channel.Unreliable] : default(CurrentNetworkStats);
            return found;
        }
    }
}
