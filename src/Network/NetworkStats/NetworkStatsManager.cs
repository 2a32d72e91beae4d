using System.Collections.Generic;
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
        public static NetworkStatsManager Instance;

        public bool GatherEntityTypeSats;
        /// <summary>
        /// Bytes a client may get per second.
        /// </summary>
        public int MaxTrafficPerSecond = 16384;

        private readonly Dictionary<ClientId, NClientTraffic> traffic = new Dictionary<ClientId, NClientTraffic>();
        private float nextCheckout;

        private void Awake()
        {
            Instance = this;
        }

        public void Init()
        {
            traffic.Clear();
            var clientManager = ClientManager.Instance;
            clientManager.RecievedBufferStatsEvent -= OnBufferRecieved;
            clientManager.SendBufferStatsEvent -= OnBufferSend;
            clientManager.RecievedBufferStatsEvent += OnBufferRecieved;
            clientManager.SendBufferStatsEvent += OnBufferSend;
        }

        public int GetCurrentQuotaForClient(ClientId client)
        {
            var clientTraffic = GetTraffic(client);
            int perSend = (MaxTrafficPerSecond + clientTraffic.extraQuota) / ClientManager.Instance.SendRate;
            return Mathf.Max(0, Mathf.Min(clientTraffic.GetRemainingTraffic(), perSend)) * 8;
        }

        private NClientTraffic GetTraffic(ClientId client)
        {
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
            nextCheckout = Time.time + 1f;
            foreach (var clientTraffic in traffic.Values)
            {
                clientTraffic.CheckoutStats(out _, out _);
            }
        }
    }
}
