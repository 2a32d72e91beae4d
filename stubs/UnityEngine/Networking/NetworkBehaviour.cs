// Stand-in for UNet's NetworkBehaviour: a script on a networked object, reading its roles from the NetworkIdentity.
namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity identity;

        private NetworkIdentity Identity
        {
            get { return identity ?? (identity = GetComponent<NetworkIdentity>()); }
        }

        public bool isServer
        {
            get { return Identity.isServer; }
        }

        public bool isLocalPlayer
        {
            get { return Identity.isLocalPlayer; }
        }

        public NetworkConnection connectionToServer
        {
            get { return Identity.connectionToServer; }
        }

        public NetworkConnection connectionToClient
        {
            get { return Identity.connectionToClient; }
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }

        public virtual void OnNetworkDestroy()
        {
        }
    }
}
