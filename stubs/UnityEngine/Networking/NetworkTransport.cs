// Stand-in for UNet's NetworkTransport: link statistics read from the LiteNetLib peers behind the connections.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class NetworkTransport
    {
        internal static readonly Dictionary<long, NetworkConnection> connections = new Dictionary<long, NetworkConnection>();
        internal static int nextHostId;

        public static int GetCurrentRtt(int hostId, int connectionId, out byte error)
        {
            NetworkConnection conn = Find(hostId, connectionId, out error);
            return conn == null ? 0 : conn.peer.RoundTripTime;
        }

        public static string GetConnectionInfo(int hostId, int connectionId, out int port, out ulong network, out ushort dstNode, out byte error)
        {
            NetworkConnection conn = Find(hostId, connectionId, out error);
            port = conn == null ? 0 : conn.peer.Port;
            network = 0;
            dstNode = 0;
            return conn == null ? string.Empty : conn.peer.Address.ToString();
        }

        internal static void Add(NetworkConnection conn)
        {
            connections[Key(conn.hostId, conn.connectionId)] = conn;
        }

        internal static void Remove(NetworkConnection conn)
        {
            connections.Remove(Key(conn.hostId, conn.connectionId));
        }

        private static NetworkConnection Find(int hostId, int connectionId, out byte error)
        {
            NetworkConnection conn;
            connections.TryGetValue(Key(hostId, connectionId), out conn);
            error = (byte)(conn == null ? NetworkError.WrongConnection : NetworkError.Ok);
            return conn;
        }

        private static long Key(int hostId, int connectionId)
        {
            return ((long)hostId << 32) | (uint)connectionId;
        }
    }

    /// <summary>
    /// Only the first three of UNet's error codes exist here; UNet's NetworkError also has
    /// WrongChannel, Timeout, BadMessage and more.
    /// </summary>
    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2
    }
}
