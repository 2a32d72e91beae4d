/*
 * Snapshot of one channel's counters for one period, produced by
 * NChannelStats.CheckoutCurrentNetworkStats. It holds payload bytes, bytes with per-buffer
 * overhead and per-type counts, and sums send and received totals on demand.
 */
using System;
using System.Collections.Generic;

namespace Network.NetworkStats
{
    public struct CurrentNetworkStats
    {
        public int CurrentSendSpeed;
        public int CurrentRecievedSpeed;
        public int CurrentRealSendSpeed;
        public int CurrentRealRecievedSpeed;

        public Dictionary<Type, int> SendEntityTypeStats;
        public Dictionary<Type, int> RecievedEntityTypeStats;

        public int CurrentTotalSpeed { get { return CurrentSendSpeed + CurrentRecievedSpeed;} }
        public int CurrentRealTotalSpeed { get { return CurrentRealSendSpeed + CurrentRealRecievedSpeed; } }
    }
}
