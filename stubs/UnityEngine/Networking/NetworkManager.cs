// Stand-in for UNet's NetworkManager: starts and stops server, client or host over LiteNetLib, spawns the player prefab and calls the On* hooks.
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static string networkSceneName = "";

        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public int maxConnections = 4;
        public GameObject playerPrefab;
        public bool isNetworkActive;
        public NetworkClient client;
        public NetworkMatch matchMaker;
        public MatchInfo matchInfo;
        private ConnectionConfig config;

        public ConnectionConfig connectionConfig
        {
            get { return config ?? (config = new ConnectionConfig()); }
        }

        private void Awake()
        {
            if (singleton != null && singleton != this)
            {
                Debug.Log("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will not be used.");
                Destroy(gameObject);
                return;
            }
            singleton = this;
            // This always survives scene loads, whereas Unity does so only while its
            // dontDestroyOnLoad option is on.
            DontDestroyOnLoad(gameObject);
        }

        #region Start and stop

        public bool StartServer()
        {
            OnStartServer();
            if (!NetworkServer.Listen(this, networkPort))
            {
                Debug.LogError("StartServer listen failed.");
                return false;
            }
            isNetworkActive = true;
            return true;
        }

        public NetworkClient StartHost()
        {
            if (!StartServer())
            {
                return null;
            }
            client = NewClient();
            client.ConnectLocalServer();
            OnStartClient(client);
            return client;
        }

        public NetworkClient StartClient()
        {
            isNetworkActive = true;
            client = NewClient();
            // This connects straight to networkAddress and networkPort even when matchInfo is set,
            // whereas Unity's manager connects through the match's relay in that case.
            client.Connect(networkAddress, networkPort);
            OnStartClient(client);
            return client;
        }

        public void StopHost()
        {
            OnStopHost();
            StopServer();
            StopClient();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            OnStopServer();
            NetworkServer.Shutdown();
            StopMatchMaker();
            isNetworkActive = false;
        }

        public void StopClient()
        {
            OnStopClient();
            isNetworkActive = false;
            if (client != null)
            {
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
            StopMatchMaker();
            ClientScene.DestroyAllClientObjects();
        }

        public void StartMatchMaker()
        {
            if (matchMaker == null)
            {
                matchMaker = gameObject.AddComponent<NetworkMatch>();
            }
        }

        public void StopMatchMaker()
        {
            if (matchMaker != null && matchInfo != null && matchInfo.networkId != NetworkID.Invalid && matchInfo.nodeId != NodeID.Invalid)
            {
                matchMaker.DropConnection(matchInfo.networkId, matchInfo.nodeId, 0, OnDropConnection);
            }
            if (matchMaker != null)
            {
                Destroy(matchMaker);
                matchMaker = null;
            }
            matchInfo = null;
        }

        private NetworkClient NewClient()
        {
            var newClient = new NetworkClient { config = connectionConfig };
            newClient.RegisterHandler(MsgType.Connect, netMsg => OnClientConnect(netMsg.conn));
            newClient.RegisterHandler(MsgType.Disconnect, netMsg => OnClientDisconnect(netMsg.conn));
            ClientScene.playerPrefab = playerPrefab;
            return newClient;
        }

        #endregion

        #region Server hooks

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (playerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            // The player spawns at the prefab's own position, whereas Unity's default uses a
            // registered NetworkStartPosition when one exists.
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab), playerControllerId);
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStopHost()
        {
        }

        #endregion

        #region Client hooks

        // Unity's default: mark the connection ready and ask the server for player 0.
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            // Unlike Unity, no Ready message is sent; the server marks the connection ready when
            // this AddPlayer request arrives.
            conn.SendByChannel(MsgType.AddPlayer, new SystemMessage(), 0);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
        }

        public virtual void OnStartClient(NetworkClient client)
        {
        }

        public virtual void OnStopClient()
        {
        }

        public virtual void OnDropConnection(bool success, string extendedInfo)
        {
        }

        #endregion
    }
}
