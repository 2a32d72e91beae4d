using System;
using System.Collections.Generic;

namespace Network.NetworkStats
{
    /// <summary>
    /// Totals of one sent or received buffer.
    /// </summary>
    public struct NetworkBufferStats
    {
        public int BytesCount;
        public int MessageCount;
        public Dictionary<Type, int> EntityTypeStats;
    }
}
