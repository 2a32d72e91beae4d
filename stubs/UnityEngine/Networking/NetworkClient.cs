// Stand-in for UNet's NetworkClient: a LiteNetLib link to a server, or the host's in-process link to its own server.
using System.Collections.Generic;
using LiteNetLib;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        internal readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        internal ConnectionConfig config = new ConnectionConfig();
        private NetManager transport;

        public NetworkClient()
        {
            ClientScene.RegisterSystemHandlers(this);
        }

        public NetworkConnection connection { get; private set; }

        public bool isConnected { get; private set; }

        public void Connect(string serverIp, int serverPort)
        {
            var listener = new EventBasedNetListener();
            NetManager host = transport = NetworkTransportLoop.CreateHost(listener, config.DisconnectTimeout);
            host.Start();
            NetworkConnection conn = connection = new NetworkConnection(NetworkTransport.nextHostId++, 1, null, handlers);
            // Events still queued after Disconnect stopped this host are dropped, as UNet drops them.
            listener.PeerConnectedEvent += peer =>
            {
                if (transport != host)
                {
                    return;
                }
                isConnected = true;
                NetworkTransport.Add(conn);
                conn.InvokeHandlerNoData(MsgType.Connect);
            };
            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                if (transport != host)
                {
                    return;
                }
                isConnected = false;
                NetworkTransport.Remove(conn);
                conn.InvokeHandlerNoData(MsgType.Disconnect);
            };
            listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
            {
                if (transport == host)
                {
                    conn.HandleBytes(reader.GetRemainingBytes());
                }
            };
            conn.peer = host.Connect(serverIp, serverPort, NetworkTransportLoop.ConnectionKey);
        }

        internal void ConnectLocalServer()
        {
            connection = new NetworkConnection(-1, 0, null, handlers);
            NetworkServer.AddLocalClient(this);
            isConnected = true;
            NetworkTransportLoop.localEvents.Enqueue(() => connection.InvokeHandlerNoData(MsgType.Connect));
        }

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            if (!isConnected)
            {
                Debug.LogError("NetworkClient SendByChannel when not connected to a server");
                return false;
            }
            return connection.SendByChannel(msgType, msg, channelId);
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public void Disconnect()
        {
            isConnected = false;
            if (transport != null)
            {
                NetworkTransport.Remove(connection);
                NetworkTransportLoop.StopHost(transport);
                transport = null;
            }
            else if (NetworkServer.localClient == this)
            {
                NetworkServer.RemoveLocalClient();
            }
        }

        /// <summary>
        /// Shutdown only disconnects here, whereas Unity's also removes the client from
        /// NetworkClient.allClients.
        /// </summary>
        public void Shutdown()
        {
            Disconnect();
        }
    }
}
