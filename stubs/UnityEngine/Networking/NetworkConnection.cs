// Stand-in for UNet's NetworkConnection: one end of a link, a LiteNetLib peer or the in-process host link.
using System.Collections.Generic;
using LiteNetLib;

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        public int hostId = -1;
        public int connectionId = -1;

        internal NetPeer peer;
        // Host mode: the other end of the in-process link; sends to it skip the socket.
        internal NetworkConnection localEnd;
        internal bool deliverAtOnce;
        // Server connections share NetworkServer's table, as in UNet.
        internal Dictionary<short, NetworkMessageDelegate> handlers;
        internal readonly List<NetworkIdentity> playerObjects = new List<NetworkIdentity>();
        internal bool isReady;

        internal NetworkConnection(int hostId, int connectionId, NetPeer peer, Dictionary<short, NetworkMessageDelegate> handlers)
        {
            this.hostId = hostId;
            this.connectionId = connectionId;
            this.peer = peer;
            this.handlers = handlers;
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            var writer = new NetworkWriter();
            writer.Write(msgType);
            writer.Write((byte)channelId);
            msg.Serialize(writer);
            byte[] bytes = writer.ToArray();
            if (localEnd != null)
            {
                NetworkConnection target = localEnd;
                // The host's client reaches its server at once; the server's answer waits for the next poll.
                if (deliverAtOnce)
                {
                    target.HandleBytes(bytes);
                }
                else
                {
                    NetworkTransportLoop.localEvents.Enqueue(() => target.HandleBytes(bytes));
                }
                return true;
            }
            if (peer == null || peer.ConnectionState != ConnectionState.Connected)
            {
                return false;
            }
            // Channel quality comes from the id alone: channel 1 is unreliable and every other id
            // is reliable ordered, whatever the ConnectionConfig declares, unlike UNet, which uses
            // the channel types configured for the connection.
            DeliveryMethod method = channelId == 1 ? DeliveryMethod.Unreliable : DeliveryMethod.ReliableOrdered;
            if (method == DeliveryMethod.Unreliable && bytes.Length > peer.GetMaxSinglePacketSize(method))
            {
                Debug.LogError("Failed to send big message of " + bytes.Length + " bytes on unreliable channel " + channelId);
                return false;
            }
            peer.Send(bytes, method);
            return true;
        }

        public void Disconnect()
        {
            if (peer != null)
            {
                peer.Disconnect();
            }
        }

        internal void HandleBytes(byte[] bytes)
        {
            var reader = new NetworkReader(bytes);
            short msgType = reader.ReadInt16();
            int channelId = reader.ReadByte();
            InvokeHandler(msgType, reader, channelId);
        }

        internal void InvokeHandlerNoData(short msgType)
        {
            if (handlers.ContainsKey(msgType))
            {
                InvokeHandler(msgType, null, 0);
            }
        }

        internal void InvokeHandler(short msgType, NetworkReader reader, int channelId)
        {
            NetworkMessageDelegate handler;
            if (!handlers.TryGetValue(msgType, out handler))
            {
                Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
                return;
            }
            handler(new NetworkMessage { msgType = msgType, conn = this, reader = reader, channelId = channelId });
        }
    }
}
