// Stand-in for UNet's ClientScene: the clients' copies of spawned objects, made from the player prefab.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class ClientScene
    {
        internal static GameObject playerPrefab;
        // Every client-side object of this process; each NetworkClient also finds its own by netId.
        internal static readonly List<NetworkIdentity> objects = new List<NetworkIdentity>();

        public static void DestroyAllClientObjects()
        {
            foreach (NetworkIdentity identity in objects)
            {
                if (identity)
                {
                    Object.Destroy(identity.gameObject);
                }
            }
            objects.Clear();
        }

        internal static void Add(NetworkClient client, NetworkIdentity identity)
        {
            client.spawned[identity.netId.Value] = identity;
            objects.Add(identity);
        }

        internal static bool Remove(NetworkClient client, uint netId, out NetworkIdentity identity)
        {
            if (!client.spawned.TryGetValue(netId, out identity))
            {
                return false;
            }
            client.spawned.Remove(netId);
            return objects.Remove(identity) && identity;
        }

        internal static void RegisterSystemHandlers(NetworkClient client)
        {
            client.RegisterHandler(MsgType.ObjectSpawn, netMsg => OnObjectSpawn(client, netMsg));
            client.RegisterHandler(MsgType.Owner, netMsg => OnOwner(client, netMsg));
            client.RegisterHandler(MsgType.ObjectDestroy, netMsg => OnObjectDestroy(client, netMsg));
        }

        private static void OnObjectSpawn(NetworkClient client, NetworkMessage netMsg)
        {
            uint netId = netMsg.ReadMessage<SystemMessage>().value;
            if (playerPrefab == null)
            {
                Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? netId=" + netId);
                return;
            }
            // Every spawn message makes a copy of the one player prefab in this stub and reads
            // only a netId, unlike UNet, which picks the registered prefab by the message's asset
            // id and applies the position and payload the message carries.
            var identity = Object.Instantiate(playerPrefab).GetComponent<NetworkIdentity>();
            identity.netId = new NetworkInstanceId(netId);
            Add(client, identity);
            identity.InvokeStartClient();
        }

        private static void OnOwner(NetworkClient client, NetworkMessage netMsg)
        {
            NetworkIdentity identity;
            if (client.spawned.TryGetValue(netMsg.ReadMessage<SystemMessage>().value, out identity) && identity)
            {
                identity.connectionToServer = netMsg.conn;
                identity.isLocalPlayer = true;
                identity.InvokeStartLocalPlayer();
            }
        }

        private static void OnObjectDestroy(NetworkClient client, NetworkMessage netMsg)
        {
            NetworkIdentity identity;
            if (Remove(client, netMsg.ReadMessage<SystemMessage>().value, out identity))
            {
                identity.InvokeNetworkDestroy();
                Object.Destroy(identity.gameObject);
            }
        }
    }
}
