// Stand-in for UNet's NetworkServer: the listening LiteNetLib host, its connections, shared handlers and spawned objects.
using System.Collections.Generic;
using LiteNetLib;

namespace UnityEngine.Networking
{
    internal static class NetworkServer
    {
        internal static bool active;
        internal static NetworkClient localClient;
        private static NetworkConnection localConnection;
        internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static readonly Dictionary<int, NetworkConnection> connections = new Dictionary<int, NetworkConnection>();
        private static readonly Dictionary<uint, NetworkIdentity> objects = new Dictionary<uint, NetworkIdentity>();
        private static NetworkManager manager;
        private static NetManager transport;
        private static uint nextNetId = 1;

        internal static bool Listen(NetworkManager owner, int port)
        {
            var listener = new EventBasedNetListener();
            NetManager host = NetworkTransportLoop.CreateHost(listener, owner.connectionConfig.DisconnectTimeout);
            if (!host.Start(port))
            {
                NetworkTransportLoop.StopHost(host);
                return false;
            }
            int hostId = NetworkTransport.nextHostId++;
            transport = host;
            manager = owner;
            active = true;
            handlers.Clear();
            // Only AddPlayer is registered, because connects and disconnects go straight to the
            // manager's OnServerConnect and OnServerDisconnect. So, unlike UNet, server handlers
            // registered for MsgType.Connect or MsgType.Disconnect are never called.
            handlers[MsgType.AddPlayer] = OnAddPlayerMessage;
            listener.ConnectionRequestEvent += request =>
            {
                if (host.ConnectedPeersCount < manager.maxConnections)
                {
                    request.AcceptIfKey(NetworkTransportLoop.ConnectionKey);
                }
                else
                {
                    request.Reject();
                }
            };
            listener.PeerConnectedEvent += peer =>
            {
                if (transport != host)
                {
                    return;
                }
                var conn = new NetworkConnection(hostId, peer.Id + 1, peer, handlers);
                peer.Tag = conn;
                connections[conn.connectionId] = conn;
                NetworkTransport.Add(conn);
                manager.OnServerConnect(conn);
            };
            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                var conn = peer.Tag as NetworkConnection;
                if (transport == host && conn != null && connections.Remove(conn.connectionId))
                {
                    NetworkTransport.Remove(conn);
                    manager.OnServerDisconnect(conn);
                }
            };
            listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
            {
                if (transport == host)
                {
                    (peer.Tag as NetworkConnection)?.HandleBytes(reader.GetRemainingBytes());
                }
            };
            return true;
        }

        internal static void Shutdown()
        {
            if (transport != null)
            {
                NetworkTransportLoop.StopHost(transport);
                transport = null;
            }
            foreach (NetworkConnection conn in connections.Values)
            {
                NetworkTransport.Remove(conn);
            }
            connections.Clear();
            objects.Clear();
            handlers.Clear();
            localConnection = null;
            localClient = null;
            active = false;
        }

        internal static void AddLocalClient(NetworkClient client)
        {
            localClient = client;
            localConnection = new NetworkConnection(-1, 0, null, handlers);
            localConnection.localEnd = client.connection;
            client.connection.localEnd = localConnection;
            client.connection.deliverAtOnce = true;
            connections[0] = localConnection;
            manager.OnServerConnect(localConnection);
        }

        internal static void RemoveLocalClient()
        {
            connections.Remove(0);
            localConnection = null;
            localClient = null;
        }

        // Spawns the player on every ready peer: the host's own client shares the server's object, remote clients make a copy.
        internal static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var identity = player.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
                return false;
            }
            // playerControllerId is never checked or stored, so each AddPlayer request spawns one
            // more player, whereas Unity refuses a second player for a controller id already in
            // use.
            SetClientReady(conn);
            var netId = new SystemMessage { value = nextNetId++ };
            identity.netId = new NetworkInstanceId(netId.value);
            identity.connectionToClient = conn;
            identity.isServer = true;
            conn.playerObjects.Add(identity);
            objects[netId.value] = identity;
            if (localClient != null)
            {
                ClientScene.Add(localClient, identity);
                identity.InvokeStartClient();
            }
            SendToReadyRemotes(MsgType.ObjectSpawn, netId);
            if (conn == localConnection)
            {
                identity.connectionToServer = conn.localEnd;
                identity.isLocalPlayer = true;
                identity.InvokeStartLocalPlayer();
            }
            else
            {
                conn.SendByChannel(MsgType.Owner, netId, 0);
            }
            return true;
        }

        internal static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (NetworkIdentity identity in conn.playerObjects)
            {
                uint netId = identity.netId.Value;
                objects.Remove(netId);
                SendToReadyRemotes(MsgType.ObjectDestroy, new SystemMessage { value = netId });
                NetworkIdentity hostCopy;
                if (localClient != null && ClientScene.Remove(localClient, netId, out hostCopy))
                {
                    identity.InvokeNetworkDestroy();
                }
                if (identity)
                {
                    Object.Destroy(identity.gameObject);
                }
            }
            conn.playerObjects.Clear();
        }

        private static void SetClientReady(NetworkConnection conn)
        {
            if (conn.isReady)
            {
                return;
            }
            conn.isReady = true;
            if (conn.peer != null)
            {
                foreach (KeyValuePair<uint, NetworkIdentity> spawned in objects)
                {
                    if (spawned.Value)
                    {
                        conn.SendByChannel(MsgType.ObjectSpawn, new SystemMessage { value = spawned.Key }, 0);
                    }
                }
            }
        }

        private static void SendToReadyRemotes(short msgType, MessageBase msg)
        {
            foreach (NetworkConnection conn in connections.Values)
            {
                if (conn.isReady && conn.peer != null)
                {
                    conn.SendByChannel(msgType, msg, 0);
                }
            }
        }

        private static void OnAddPlayerMessage(NetworkMessage netMsg)
        {
            manager.OnServerAddPlayer(netMsg.conn, (short)netMsg.ReadMessage<SystemMessage>().value);
        }
    }
}
