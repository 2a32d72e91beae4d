// Stand-in for UNet's NetworkIdentity: a spawned object's network id, roles and connections.
namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        private bool spawnedOnServer;

        public NetworkInstanceId netId { get; internal set; }

        public bool isServer
        {
            get { return spawnedOnServer && NetworkServer.active; }
            internal set { spawnedOnServer = value; }
        }

        public bool isLocalPlayer { get; internal set; }

        public NetworkConnection connectionToServer { get; internal set; }

        public NetworkConnection connectionToClient { get; internal set; }

        /// <summary>
        /// An exception from one behaviour's OnStartClient ends this loop, so the behaviours after
        /// it never get the call; UNet instead catches and logs the error for each behaviour and
        /// goes on.
        /// </summary>
        internal void InvokeStartClient()
        {
            foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>())
            {
                behaviour.OnStartClient();
            }
        }

        internal void InvokeStartLocalPlayer()
        {
            foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>())
            {
                behaviour.OnStartLocalPlayer();
            }
        }

        internal void InvokeNetworkDestroy()
        {
            foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>())
            {
                behaviour.OnNetworkDestroy();
            }
        }
    }

    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value)
        {
            Value = value;
        }

        public uint Value { get; }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
