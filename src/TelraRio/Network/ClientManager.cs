/*
 * Tracks the clients known to this process, runs the register handshake between client and server,
 * and turns incoming byte messages into encodable entities that it hands to per-client, per-type
 * callbacks. Each client's spawned Client object arrives through AddPendingClient; the client's
 * local player then resends a PlayerRegisterState every second until it is accepted. The server
 * finds the sender in pendingClients, checks its version, fetches its profile off the main thread,
 * then connects or reconnects it and keeps sending PlayerAcceptedState until an avatar exists for
 * it. After that, OnNetworkMessage frames each payload into a shared buffer and
 * ProceedReceiveBufferActions decodes and dispatches it. The static IsServer and IsNetworkActiv
 * flags, NetworkClients, ClientToId and the subscription table are shared state, and scene loads,
 * unloads and disconnects reset them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Network;
using Assets.Network.BitUtils;
using Assets.Network.DataServer;
using Network.NetworkStats;
using TelraRio.GlobalComponent;
using static Stuff;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace TelraRio.Network
{
    /// <summary>
    /// Manager for base operaion with clients.
    /// Including broadcast events of entities receiving and providing right transfer all subscribers.
    /// </summary>
    public class ClientManager : MonoBehaviour
    {
        public const int DataServerReconnectAttemptsCount = 3;
        /// <summary>
        /// Message type under which OnNetworkMessage is registered; RegisterPlayerCoroutine sends
        /// with it, and HandlePlayerRegisterMessage gives any other type back to the data path.
        /// </summary>
        private const short ClientRegisterMessagesCode = 48;
        /// <summary>
        /// Claimed by the first Awake, or found lazily by the Instance getter.
        /// </summary>
        private static ClientManager instance;
        /// <summary>
        /// Looked up lazily by ToggleBanner and kept for later calls.
        /// </summary>
        private static AdsManager adsManager;

        /// <summary>
        /// Set by ProceedIsServer and cleared only by InvokeOnNetworkDisconnect; the handshake code
        /// also reads ConnectManager.Instance.IsServer, which is a separate flag.
        /// </summary>
        public static bool IsServer = false;
        /// <summary>
        /// Becomes true in InvokeOnNetworkActiveEvent; until then sends are dropped and incoming
        /// data messages are ignored, and a disconnect sets it back to false.
        /// </summary>
        public static bool IsNetworkActiv = false;
       
        #region [Event and delegates]

        /// <summary>
        /// Connect is raised by ConnectClient and again for every known client by
        /// InitClientsForGameScene; Disconnect is raised by OnClientDisconnect and Reconnect by
        /// ReconnectClient.
        /// </summary>
        public delegate void OnClientConnectAction(ClientId client);
        public event OnClientConnectAction OnClientConnectEvent;
        public event OnClientConnectAction OnClientDisconnectEvent;
        public event OnClientConnectAction OnClientReconnectEvent;

        public delegate void OnNetworkAction();
        /// <summary>
        /// Active is raised on each call to InvokeOnNetworkActiveEvent; Disconnect is raised first
        /// thing in InvokeOnNetworkDisconnect.
        /// </summary>
        public event OnNetworkAction OnNetworkActiveEvent;
        public event OnNetworkAction OnNetworkDisconnectEvent;

        /// <summary>
        /// fromServer is true whenever this process is not the server.
        /// </summary>
        public delegate void ReceiveMessageAction(IEncodable stateEntity, ClientId client, bool fromServer);

        public delegate void ReceiveMessageOfTypeFromClientAction(ClientId client, Type type);

        /// <summary>
        /// Received is raised once per decoded incoming buffer; Send is raised only through
        /// ProceedSendBufferStatsActions.
        /// </summary>
        public delegate void BufferStatsAction(ClientId client, int channel, NetworkBufferStats stats);
        public event BufferStatsAction RecievedBufferStatsEvent;
        public event BufferStatsAction SendBufferStatsEvent;

        #endregion
        #region [Properties]

        public static ClientManager Instance
        {
            // Returns the instance claimed in Awake, or searches the scene on first use; the
            // result is null if no ClientManager exists.
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<ClientManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// When true, SendMessageToServer and SendMessageToClient return without sending.
        /// </summary>
        public bool DebugMessagesOnly = false;
        /// <summary>
        /// Set by AddPlayer for the local player; SendMessageToServer and
        /// SubscribeToMessageActionFromServer use it, and it is null again after a menu load or a
        /// disconnect.
        /// </summary>
        public ClientId LocalClient;
        public int NetworkClientsCount
        {
            // With a listen server's own player and three remote players in the list, this gives
            // 3.
            get { return NetworkClients.Count - 1; } //excluding server
        }

        /// <summary>
        /// When true, OnPlayerInfoReceived turns away new clients while IsServerFull holds, and
        /// IsServerFull counts one extra slot.
        /// </summary>
        public bool UseAutoDisconnect = false;
        /// <summary>
        /// Decoded-entity counts per type for the buffer being processed; keys are seeded in
        /// OnEnable and zeroed after each buffer is reported.
        /// </summary>
        private readonly Dictionary<Type, int> entityTypeStats = new Dictionary<Type, int>();
        /// <summary>
        /// Most recently added client; AddPlayer uses it to stagger send times.
        /// </summary>
        private ClientId lastClient;
        /// <summary>
        /// Copied from NetworkStatsManager once in OnEnable.
        /// </summary>
        private bool GatherEntityTypeSats;

        /// <summary>
        /// Records that this client was accepted, so a later non-menu scene load replays the accept
        /// path; a menu load clears it.
        /// </summary>
        private bool localPlayerAccepted = false;

        #endregion

        [SerializeField]
        public string MenuSceneName;

        /// <summary>
        /// Keyed by the client's connection id cast to ushort; Dictionary.Add throws if that key is
        /// already present.
        /// </summary>
        public Dictionary<ushort, ClientId> ClientToId = new Dictionary<ushort, ClientId>();
        /// <summary>
        /// Registered clients, including the local player; their order sets the send-time stagger.
        /// </summary>
        public List<ClientId> NetworkClients = new List<ClientId>();
        /// <summary>
        /// Server-side Client objects that are connected but not yet registered;
        /// HandlePlayerRegisterMessage looks up the sender of a register message here.
        /// </summary>
        public List<Client> pendingClients = new List<Client>();

        /// <summary>
        /// Reused for every incoming data message in OnNetworkMessage, so its contents are valid
        /// only until the next message arrives.
        /// </summary>
        private readonly BitBuffer buffer = new BitBuffer(); // buffer for all udp messages

        public int SendRate = 20;
        public float SendDeltaTime
        {
            // Send interval, never shorter than the physics step: SendRate 20 gives 0.05 s, while
            // SendRate 100 gives 0.01 s, which is raised to a fixedDeltaTime of 0.02 s.
            get { return 1f / SendRate < Time.fixedDeltaTime ? Time.fixedDeltaTime : 1f / SendRate; }
        }

        #region [MonoBehaviour]

        /// <summary>
        /// Register process description:
        /// 1) Client connect
        /// 2) Client sends PlayerRegisterState
        /// 3) Server receives state (in method HandlePlayerRegisterMessage):
        ///     a) Register client (add him to sending queue)
        ///     c) Receive player info from a DataServer
        /// 4) Player is succesful connected
        /// </summary>

        private void Awake()
        {
            // The first instance claims the singleton; later ones leave the field as it is.
            if (null == instance)
            {
                instance = this;
            }
            else
            {
                return;
            }
        }

        private void OnEnable()
        {
            // Paired with the removals in OnDisable so that a re-enabled object does not subscribe
            // twice.
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;

            GatherEntityTypeSats = NetworkStatsManager.Instance.GatherEntityTypeSats;
            // Every encodable type starts at zero so that the increments in
            // ProceedReceiveBufferActions find an existing key.
            if (GatherEntityTypeSats)
            {
                foreach (var type in EncodingAdapterHelper.Instance.GetEncodableTypes())
                {
                    entityTypeStats[type] = 0;
                }
            }
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
        }

        public void SetClientSleep(ClientId client, bool sleeping)
        {
            // Only registered clients can be put to sleep or woken.
            if (NetworkClients.Contains(client))
            {
                client.UnityClient.SetSleeping(sleeping);
            }
        }

        public bool IsServerFull()
        {
            // A client never reports full.
            if (IsServer == false)
                return false;

            // With maxConnections 8, the server is full at 8 remote clients; with
            // UseAutoDisconnect on, 7 already count as full because 7 + 1 >= 8.
            return NetworkManager.singleton.maxConnections <= (UseAutoDisconnect == false ? NetworkClientsCount : NetworkClientsCount + 1);
        }

        #endregion
        #region [Methods]

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // The server handles only additive loads; clients handle every load mode.
            if (mode != LoadSceneMode.Additive && IsServer) return;

            EncodingHelperManager.Instance.Init();

            // Returning to the menu drops every subscriber, client and id mapping, so the next
            // session starts empty.
            if (SceneManager.GetActiveScene().name == MenuSceneName)
            {
                ClearEvents();
                LocalClient = null;
                NetworkClients.Clear();
                ClientToId.Clear();
                localPlayerAccepted = false;
                return;
            }

            // Replays the accept path for an already accepted client; it does nothing while
            // IsNetworkActiv is still true.
            if (IsServer == false && localPlayerAccepted)
                OnRecievePlayerAccepted(null);

            if (IsServer)
            {
                // Runs one second later by method name, so the string must match the method name;
                // the round hook is removed in ClearEvents and OnDestroy.
                Invoke("InitClientsForGameScene", 1);
                RoundManager.Instance.RoundStartEvent += UpdatePlayersInfos;
            }
        }

        private void OnSceneUnloaded(Scene scene)
        {
            // Every subscriber is dropped on each unload, so listeners must subscribe again in the
            // new scene.
            Instance.ClearEvents();
        }

        public void ClearEvents()
        {
            if (IsServer)
                RoundManager.Instance.RoundStartEvent -= UpdatePlayersInfos;

            // Each handler is removed one by one through the invocation list, leaving the event
            // null.
            if (OnClientConnectEvent != null)
            {
                var events = OnClientConnectEvent.GetInvocationList();
                foreach (var handler in events)
                {
                    OnClientConnectEvent -= (OnClientConnectAction)handler;
                }
            }

            if (OnClientDisconnectEvent != null)
            {
                var events = OnClientDisconnectEvent.GetInvocationList();
                foreach (var handler in events)
                {
                    OnClientDisconnectEvent -= (OnClientConnectAction)handler;
                }
            }

            if (OnNetworkActiveEvent != null)
            {
                var events = OnNetworkActiveEvent.GetInvocationList();
                foreach (var handler in events)
                {
                    OnNetworkActiveEvent -= (OnNetworkAction)handler;
                }
            }

            if (OnNetworkDisconnectEvent != null)
            {
                var events = OnNetworkDisconnectEvent.GetInvocationList();
                foreach (var handler in events)
                {
                    OnNetworkDisconnectEvent -= (OnNetworkAction)handler;
                }
            }

            if (RecievedBufferStatsEvent != null)
            {
                var events = RecievedBufferStatsEvent.GetInvocationList();
                foreach (var handler in events)
                {
                    RecievedBufferStatsEvent -= (BufferStatsAction)handler;
                }
            }

            if (SendBufferStatsEvent != null)
            {
                var events = SendBufferStatsEvent.GetInvocationList();
                foreach (var handler in events)
                {
                    SendBufferStatsEvent -= (BufferStatsAction)handler;
                }
            }

            // Per-type message subscriptions are also dropped, so they must be made again after
            // every scene change.
            receiveMessageActions.Clear();
        }

        public void InitClientsForGameScene()
        {
            // Ignored if the menu scene became active before the delayed call ran.
            if (SceneManager.GetActiveScene().name == MenuSceneName)
                return;

            NetworkStatsManager.Instance.Init();

            // Raises network active again, which also calls ConnectManager.SuccessfulConnection,
            // so listeners in the new scene hear it.
            if (LocalClient != null && LocalClient.UnityClient != null)
                InvokeOnNetworkActiveEvent(); // first time after joing to game scene

            // Connect is replayed for every client already registered, so that new-scene listeners
            // learn of them.
            foreach (var client in NetworkClients)
            {
                if (OnClientConnectEvent != null)
                {
                    Debug.Log("OnClientConnectEvent: " + client.UnityClient.name + ", " + client.Id);
                    OnClientConnectEvent(client);
                }
            }
        }

        #region [Client and server connection]

        /// <summary>
        /// Try to register the client to server. 
        /// Server:
        ///     - wait for the local connection
        ///     - move client from pending to selectable
        /// Client:
        ///     - connect joins local player
        ///     - start register coroutine
        ///     - on receive registered - invoke net action
        /// 
        /// see ARENA-135 for details about disconnect on wrong version
        /// </summary>
        public void AddPendingClient(Client client)
        {
            // A client registers every spawned Client object at once, and its local player starts
            // the register loop. A server registers its own host player at once and keeps remote
            // ones pending until their register message arrives.
            Debug.Log("AddPendingClient " + client.gameObject.name);
            if (ConnectManager.Instance.IsServer == false)
            {
                AddPlayer(new ClientId(client));

                if (client.isLocalPlayer)
                {
                    Debug.Log("AddLocalPlayer");
                    StartCoroutine(RegisterPlayerCoroutine());
                }
            }
            else
            {
                if (client.isLocalPlayer)
                {
                    AddPlayer(new ClientId(client));
                    // Remove does nothing if the host player was never pending.
                    pendingClients.Remove(client);
                }
                else
                    pendingClients.Add(client);
            }
        }

        public void AddPlayer(ClientId client)
        {
            // Objects without a Unity client are ignored.
            if (null == client.UnityClient)
                return;

            // LocalClient is updated even when this ClientId is already in the list.
            if (client.isLocalPlayer)
            {
                LocalClient = client; //isLocalPlayer can be true only for local client
                if (IsServer)
                    InvokeOnNetworkActiveEvent(); //for server listen server event
            }

            // Clients already in the list are skipped, so the parenting, the list entry and the id
            // entry below are added once.
            if (NetworkClients.Contains(client))
                return;

            // The client object is reparented under this manager before it joins NetworkClients
            // and ClientToId.
            client.UnityClient.transform.parent = this.transform;
            NetworkClients.Add(client);

            //assing ClientId
            ClientToId.Add((ushort)client.UnityClient.ConnectionId, client);

            // The first client sends one SendDeltaTime from now; each later one sends one physics
            // step after the previous client's current NextSendTime. At time 10 with 0.05 and
            // 0.02, the times are 10.05, 10.07 and 10.09.
            if (lastClient == null || null == lastClient.UnityClient)
                client.UnityClient.NextSendTime = Time.time + SendDeltaTime;
            else
                client.UnityClient.NextSendTime = lastClient.UnityClient.NextSendTime + Time.fixedDeltaTime;

            lastClient = client;
        }

        #endregion

        /// <summary>
        /// Encoded and send to server message
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stateEntity"></param>
        /// <param name="channel"></param>
        public void SendMessageToServer<T>(T stateEntity, Channel channel) where T : IEncodable
        {
            // Messages are dropped silently before the network is active or in debug-only mode.
            if (!IsNetworkActiv) return;

            if (DebugMessagesOnly) return;

            // Needs LocalClient to be set, which happens when the local player is added.
            LocalClient.SendMessageToServer(stateEntity, channel);
        }

        public void SendMessageToClient<T>(ClientId clientReceiver, T stateEntity, Channel channel) where T : IEncodable
        {
            if (!IsNetworkActiv) return;

            if (DebugMessagesOnly) return;

            // The local player is skipped, because it needs no network send.
            if (clientReceiver.isLocalPlayer) return;

            clientReceiver.SendMessageToClient(stateEntity, channel);
        }

        public void SendMessageToAllClients<T>(T stateEntity, Channel channel) where T : IEncodable
        {
            // Every target still passes the checks in SendMessageToClient.
            foreach (var client in NetworkClients)
            {
                if (client.isLocalPlayer)
                    continue;

                SendMessageToClient(client, stateEntity, channel);
            }
        }

        public void SendMessageToAllClientsWithException<T>(T stateEntity, ClientId exceptionClient, Channel channel) where T : IEncodable
        {
            foreach (var client in NetworkClients)
            {
                if (client.isLocalPlayer)
                    continue;

                // Compared with the == operator of ClientId.
                if (client == exceptionClient)
                    continue;

                SendMessageToClient(client, stateEntity, channel);
            }
        }

        /// <summary>
        /// Keyed by client, then by the exact runtime type of the decoded entity, because dispatch
        /// uses GetType; a callback subscribed for a base type does not receive derived types.
        /// </summary>
        private readonly Dictionary<ClientId, Dictionary<Type, ReceiveMessageAction>> receiveMessageActions =
            new Dictionary<ClientId, Dictionary<Type, ReceiveMessageAction>>();

        // Set event on current message type
        public void SubscribeToMessageAction(ClientId client, ReceiveMessageAction callback, Type messageType, bool rewrite = true)
        {
            // A null client, such as LocalClient before it is set, is ignored.
            if (client == null) return;

            if (!receiveMessageActions.ContainsKey(client)) //new client
            {
                receiveMessageActions.Add(client, new Dictionary<Type, ReceiveMessageAction>());
            }

            // Each new type starts with an empty delegate, so the -=, += and invocation below
            // never meet null.
            if (!receiveMessageActions[client].ContainsKey(messageType))
                receiveMessageActions[client].Add(messageType, delegate { });

            // With rewrite on, an earlier copy of the same callback is removed first, so it runs
            // once. With rewrite off, repeated calls stack, and the callback runs once per
            // subscription.
            if (rewrite)
                receiveMessageActions[client][messageType] -= callback; // remove subscribe if it already have
            receiveMessageActions[client][messageType] += callback;
        }

        public void SubscribeToMessageActionFromAllClients(ReceiveMessageAction callback, Type messageType, bool rewrite = true)
        {
            // Covers only clients registered now; clients that join later need their own
            // subscription.
            foreach (var client in NetworkClients)
            {
                SubscribeToMessageAction(client, callback, messageType, rewrite);
            }
        }

        public void SubscribeToMessageActionFromServer(ReceiveMessageAction callback, Type messageType, bool rewrite = true)
        {
            // Does nothing while LocalClient is null.
            SubscribeToMessageAction(LocalClient, callback, messageType, rewrite);
        }

        public void ProceedReceiveBufferActions(ClientId client, int channel, BitBuffer buffer)
        {
            var fromServer = !IsServer;
            // A buffer from a client with no subscriptions is skipped entirely, and no stats event
            // is raised for it.
            if (!receiveMessageActions.ContainsKey(client) || buffer == null) return;

            NetworkBufferStats stats;
            // The current offset marks the end of the written bits; the buffer is rewound and read
            // one entity at a time up to that point.
            var bitCount = buffer.GetOffset();
            // Rounds up to whole bytes: 83 bits gives 10 + 1 = 11 bytes, and 80 bits gives exactly
            // 10.
            stats.BytesCount = bitCount / 8 + Math.Sign(bitCount % 8);
            int messageCount = 0;

            buffer.ResetOffset();
            while (buffer.GetOffset() < bitCount)
            {
                var stateEntity = DataEncoder.Instance.ReadFrom(buffer);
                if (stateEntity == null) break; // its mean that we read bytes empty after packets
                var type = stateEntity.GetType();

                // The server updates packet-loss statistics from every CharacterState it receives.
                if (IsServer)
                {
                    var stateCharacter = stateEntity as CharacterState;
                    if (stateCharacter != null)
                    {
                        client.UnityClient.ProceedPacketLossStatistic(stateCharacter);
                    }
                }

                messageCount++;
                if (GatherEntityTypeSats)
                {
                    entityTypeStats[type]++;
                }

                // Types with no subscription are decoded and counted but not dispatched.
                if (receiveMessageActions[client].ContainsKey(type))
                    receiveMessageActions[client][type](stateEntity, client, fromServer);
            }

            stats.MessageCount = messageCount;
            // This is the same dictionary that is zeroed right after the event, so handlers must
            // copy the counts during the call.
            stats.EntityTypeStats = entityTypeStats;
            if (RecievedBufferStatsEvent != null)
                RecievedBufferStatsEvent(client, channel, stats);

            if (GatherEntityTypeSats)
            {
                foreach (var type in EncodingAdapterHelper.Instance.GetEncodableTypes())
                {
                    entityTypeStats[type] = 0;
                }
            }
        }

        public void ProceedSendBufferStatsActions(Client client, int channel, NetworkBufferStats stats)
        {
            // Maps the raw Client to its registered ClientId; nothing is raised for unregistered
            // clients or when there are no listeners.
            var clientId = NetworkClients.Find(item => item.UnityClient == client);
            if (SendBufferStatsEvent == null || clientId == null) return;
            SendBufferStatsEvent(clientId, channel, stats);
        }

        public void OnClientDisconnect(ClientId client)
        {
            if (OnClientDisconnectEvent != null)
                OnClientDisconnectEvent(client);

            // The disconnect event runs before removal, so handlers can still find the client in
            // NetworkClients.
            NetworkClients.Remove(client);
            // The id entry is found through the client's connection id, so UnityClient must still
            // exist here; the client's subscriptions are dropped as well.
            ClientToId.Remove((ushort)client.UnityClient.ConnectionId);
            receiveMessageActions.Remove(client);
        }

        public void ProceedIsServer(bool isServer)
        {
            // Once the server role is set, later calls are ignored until InvokeOnNetworkDisconnect
            // clears it.
            if (IsServer) //current role has already been recognized
                return;

            IsServer = isServer;
        }

        #region [Connection protocol events]

        public IEnumerator RegisterPlayerCoroutine()
        {
            // Waits for the data server connection, because the register state carries its player
            // id and token.
            yield return new WaitUntil(() => DataServerManager.DataSereverConnected);
            var state = new PlayerRegisterState
            {
                GoogleId = DataServerManager.PlayerId,
                Token = DataServerManager.Token,
                Version = ConnectManager.Instance.CurrentVersion,
                Bundle = Application.bundleIdentifier,
            };

            // The buffer is sized to the encoded size of PlayerRegisterState.
            var bBuffer = new BitBuffer(DataEncoder.Instance.GetEncodedSize(typeof(PlayerRegisterState)));
            DataEncoder.Instance.WriteTo(bBuffer, state);
            var message = new SimpleBytesMessage();
            message.Fetch(bBuffer);
            // Resends reliably once a second until the accept makes the network active or the
            // client object is gone; the server turns duplicates away through
            // RecievedPlayerRegister.
            while (!IsNetworkActiv && NetworkManager.singleton.client != null)
            {
                NetworkManager.singleton.client.SendByChannel(ClientRegisterMessagesCode, message, (int)Channel.Reliable);
                yield return new WaitForSeconds(1);
            }
        }

        public IEnumerator AcceptPlayerCoroutine(ClientId client)
        {
            var state = new PlayerAcceptedState();
            // Sends on the unreliable channel once a second until the server has an avatar for
            // this client or its Unity client is gone, so a lost accept is simply sent again.
            while (!AvatarManager.Instance.ServerOnlyAvatarList.ContainsKey(client) && client.UnityClient != null)
            {
                client.UnityClient.SendMessageToClient(state, Channel.Unreliable);
                yield return new WaitForSeconds(1);
            }
        }

        #endregion

        public void RegisterMessageHandler(NetworkConnection clientInfo)
        {
            // The server registers on each client connection; a client registers once on its own
            // connection. Both routes lead to OnNetworkMessage.
            if (IsServer)
                clientInfo.RegisterHandler(ClientRegisterMessagesCode, OnNetworkMessage);
            else
                NetworkManager.singleton.client.RegisterHandler(ClientRegisterMessagesCode, OnNetworkMessage);
        }

        public void InvokeOnNetworkActiveEvent()
        {
            // Can run more than once per session (from AddPlayer, InitClientsForGameScene and
            // OnRecievePlayerAccepted), and it raises the event each time.
            IsNetworkActiv = true;
            ConnectManager.Instance.SuccessfulConnection();

            if (OnNetworkActiveEvent != null)
                OnNetworkActiveEvent();
        }

        public void InvokeOnNetworkDisconnect()
        {
            if (OnNetworkDisconnectEvent != null)
                OnNetworkDisconnectEvent();

            // Iterates over a copy because OnClientDisconnect removes entries from NetworkClients;
            // each client raises its disconnect event before its game object is destroyed.
            foreach (var client in NetworkClients.ToArray())
            {
                OnClientDisconnect(client);
                Destroy(client.UnityClient.gameObject);
            }

            receiveMessageActions.Clear();
            NetworkClients.Clear();
            ClientToId.Clear();
            LocalClient = null;

            // These four events are set to null outright, unlike ClearEvents, which removes
            // handlers one by one.
            OnClientConnectEvent = null;
            OnNetworkActiveEvent = null;
            OnClientDisconnectEvent = null;
            OnNetworkDisconnectEvent = null;

            IsNetworkActiv = false;
            // Unlike ClearEvents, this also resets both static flags, so the next session decides
            // its role again.
            IsServer = false;

            ToggleBanner(true);
        }

        private void ToggleBanner( bool showBanner )
        {
            if (null == adsManager)
            {
                adsManager = FindObjectOfType<AdsManager>();
            }

            // Nothing happens if no AdsManager is in the scene.
            if (null != adsManager)
            {
                adsManager.ToggleBanner( showBanner );
            }
        }

        #region [Connection logic]

        private bool HandlePlayerRegisterMessage(NetworkMessage msg)
        {
            // Returns false, handing the message to the data path, when the server has no pending
            // clients, when the client is already active, or when the type differs. Returns true
            // when the message was taken as a handshake message.
            if ((ConnectManager.Instance.IsServer == true && pendingClients.Count <= 0) ||
                (ConnectManager.Instance.IsServer == false && IsNetworkActiv == true) ||
                (msg.msgType != ClientRegisterMessagesCode))
                return false;

            var buffer = new BitBuffer();
            Client client = null;
            Type messageType = null;
            IEncodable entity = null;

            //Loog for register message
            if (ConnectManager.Instance.IsServer)
            {
                // Destroyed Client objects, which Unity treats as null, are pruned first.
                pendingClients.RemoveAll(item => null == item);

                foreach (var item in pendingClients)
                {
                    if (null == item)
                        continue;

                    var itemId = IsServer == false ? item.connectionToServer.connectionId : item.connectionToClient.connectionId;

                    if (itemId == msg.conn.connectionId)
                    {
                        client = item;
                        break;
                    }
                }
                // A message from a connection that is not pending goes to the data path.
                if (client == null)
                    return false;
            }

            var data = msg.ReadMessage<SimpleBytesMessage>().data;
            // A null payload is consumed without any action.
            if (data == null)
                return true;

            buffer.ResetOffset();
            // Copies the payload, appends a zero of PacketCodeSize after it as OnNetworkMessage
            // does, and rewinds to read from the start; this local buffer leaves the shared one
            // untouched.
            buffer.EnsureOffset(data.Length + EncodingAdapterHelper.Instance.PacketCodeSize);
            buffer.CopyFrom(data, 0, data.Length);
            buffer.WriteInt(0, EncodingAdapterHelper.Instance.PacketCodeSize);
            var count = buffer.GetOffset();
            buffer.ResetOffset();

            if (buffer.GetOffset() <= count)
            {
                // Only the first entity is read, and a null decode is consumed.
                entity = DataEncoder.Instance.ReadFrom(buffer);
                if (entity == null)
                    return true;

                messageType = entity.GetType();
            }

            // The server acts only on register states and a client only on accept states; any
            // other decoded type is consumed and dropped.
            if (ConnectManager.Instance.IsServer && entity != null && messageType == typeof(PlayerRegisterState))
            {
                OnRecievePlayerRegister(client, (PlayerRegisterState)entity);
            }

            if (!ConnectManager.Instance.IsServer && entity != null && messageType == typeof(PlayerAcceptedState))
            {
                OnRecievePlayerAccepted((PlayerAcceptedState)entity);
            }

            return true;
        }

        private void OnRecievePlayerRegister(Client client, PlayerRegisterState state)
        {
            Debug.Log("OnRecievePlayerRegister");
            // Every register is checked, so a rejected client that sends again before its disconnect arrives is
            // turned away again.
            if (IsServer && !ConnectManager.Instance.IsClientVersionCompatible(state.Bundle, state.Version))
            {
                // The client is disconnected without any reply.
                Debug.LogFormat("Client with incomparable version disconnected. Bundle={0}, Version={1}", state.Bundle, state.Version);
                client.ClientInfo.Disconnect();
                return;
            }

            // A repeated register from the same connection, caused by the client's one-second
            // resend loop, never starts a second profile lookup; it gets another accept only once
            // the client is registered, not while its lookup runs.
            if (client.RecievedPlayerRegister)
            {
                var accepted = new PlayerAcceptedState();
                if (!pendingClients.Contains(client))
                    client.SendMessageToClient(accepted, Channel.Unreliable);
                return;
            }

            // The flag is set before the lookup starts, so resends that arrive during the lookup
            // take the branch above.
            client.RecievedPlayerRegister = true;

            // The lookup runs on a worker thread, and its result is passed back to the main
            // thread, because OnPlayerInfoReceived touches Unity objects and the client lists.
            ExternalThreadExecuter.Instance.Run
            (() =>
            {
                DataServerManager.GetPlayerInfo(state.Token, playerInfo => 
                {
                    MainThreadExecuter.Instance.Run(() => { OnPlayerInfoReceived(playerInfo, client, state); });
                });
            });
        }

        private void OnPlayerInfoReceived(PlayerInfoResponse playerInfo, Client client, PlayerRegisterState registerState)
        {
            // Catches a Client destroyed during the lookup, which Unity reports as null.
            if (null == client)
            {
                Debug.LogError("Client disconnected while tryed to get his info from dataserver");
                return;
            }

            if (playerInfo == null || !playerInfo.IsOk)
            {
                Debug.LogError("Bad player info from dataserver");
                client.ClientInfo.Disconnect();
                return;
            }

            // A registered client with the same data server id is treated as a reconnect, so the
            // existing ClientId and its subscriptions are kept.
            var clientId = NetworkClients.Find(item => item.Id == playerInfo.data.GetId());

            if (clientId != null)
            {
                ReconnectClient(clientId, client, registerState.Token);
                return;
            }

            // Full servers turn clients away only when UseAutoDisconnect is on.
            if (UseAutoDisconnect && IsServerFull())
            {
                client.ClientInfo.Disconnect();
            }
            else
            {
                ConnectClient(client, registerState, playerInfo);
            }
        }

        private void ConnectClient(Client newClient, PlayerRegisterState registerState, PlayerInfoResponse playerInfo)
        {
            Debug.Log("Connect: " + newClient.name + " has id " + playerInfo.data.GetId());
            // The client leaves pending first, so later duplicate registers get an accept through
            // the resend branch. It is added before the connect event runs, so handlers find it in
            // NetworkClients.
            pendingClients.Remove(newClient);

            var playerId = new ClientId(newClient, playerInfo.data.GetId(), registerState.Token);
            AddPlayer(playerId);

            Singletone.SetPlayerItemsByClientIdOnServer(playerId, playerInfo.data.stuffs);
            
            if (OnClientConnectEvent != null)
                OnClientConnectEvent(playerId);

            // The accept loop is started last, after handlers have had a chance to create the
            // avatar that ends it.
            StartCoroutine(AcceptPlayerCoroutine(playerId));
        }

        private void ReconnectClient(ClientId playerToReconnect, Client newClient, string newToken)
        {
            Debug.Log("Reconnect: " + newClient.name + " to " + playerToReconnect.Id);
            pendingClients.Remove(newClient);
            // The existing ClientId is rebound to the new Client object and token.
            playerToReconnect.Reconnect(newClient, newToken);

            if (OnClientReconnectEvent != null)
                OnClientReconnectEvent(playerToReconnect);

            var accepted = new PlayerAcceptedState();
            // A single accept is sent here; further resends from the client are answered by the
            // duplicate branch in OnRecievePlayerRegister.
            newClient.SendMessageToClient(accepted, Channel.Unreliable);
        }

        private void UpdatePlayersInfos()
        {
            // Drops item entries for clients that are no longer registered, then fetches each
            // remaining player's items again by token.
            Singletone.StuffForPlayerOnServer = Singletone.StuffForPlayerOnServer.Where(kvp => NetworkClients.Contains(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            foreach (var clientId in Singletone.StuffForPlayerOnServer.Keys)
            {
                if (clientId == null || clientId.UnityClient == null)
                    continue;

                var currentClient = clientId;
                ExternalThreadExecuter.Instance.Run(()=> { DataServerManager.GetPlayerInfo(currentClient.Token, (PlayerInfoResponse playerInfo) => {
                    MainThreadExecuter.Instance.Run(() => {
                        // Items are replaced only when the response is OK, so a failed lookup
                        // keeps the previous items.
                        if (playerInfo != null && playerInfo.IsOk && currentClient != null)
                            Singletone.SetPlayerItemsByClientIdOnServer(currentClient, playerInfo.data.stuffs);
                    });
                });});
            }
        }

        private void OnRecievePlayerAccepted(PlayerAcceptedState state)
        {
            // Ignored once active, which also makes the scene-load replay harmless.
            if (IsNetworkActiv) { return; }
            InvokeOnNetworkActiveEvent();

            // Removing before adding keeps a single subscription however often this runs; the
            // state argument is not read, so OnSceneLoaded passes null.
            NetworkSceneManager.Instance.OnLocationLoad -= InitClientsForGameScene;
            NetworkSceneManager.Instance.OnLocationLoad += InitClientsForGameScene;
            localPlayerAccepted = true;
        }

        #endregion

        #region [NetworkEvents]

        private void OnNetworkMessage(NetworkMessage msg)
        {
            //Proceed player register messages
            if (HandlePlayerRegisterMessage(msg))
                return;

            // Data messages are ignored until the accept has made the network active.
            if (IsNetworkActiv == false)
                return;

            if (!IsServer)
                DebugManager.Instance.CountUpdate();

            ClientId client = null;
            // Finds the sender by connection id, using the server-side or client-side connection
            // according to IsServer; clients with no connection are skipped.
            foreach (var netClient in NetworkClients)
            {
                if (netClient.UnityClient.connectionToServer == null && netClient.UnityClient.connectionToClient == null)
                    continue;

                var connectionId = IsServer == false ? netClient.UnityClient.connectionToServer.connectionId : netClient.UnityClient.connectionToClient.connectionId;

                if (connectionId == msg.conn.connectionId)
                {
                    client = netClient;
                    break;
                }
            }

            if (IsServer)
            {
                int port;
                ulong network;
                ushort dstNode;
                byte error;
                // The server logs any transport error reported for the sender's connection.
                NetworkTransport.GetConnectionInfo(msg.conn.hostId, msg.conn.connectionId, out port, out network, out dstNode, out error);
                if (error != (int)NetworkError.Ok)
                    Debug.LogErrorFormat("Connection error {0}, {1}. See ARENA-208 for details", error, (NetworkError)error);
            }

            // Messages from connections that match no registered client are dropped.
            if (client != null)
            {
                var data = msg.ReadMessage<SimpleBytesMessage>().data;
                // Applies the same framing as HandlePlayerRegisterMessage, but in the shared
                // buffer, which ProceedReceiveBufferActions then rewinds and decodes.
                buffer.ResetOffset();
                buffer.EnsureOffset(data.Length + EncodingAdapterHelper.Instance.PacketCodeSize);
                buffer.CopyFrom(data, 0, data.Length);
                buffer.WriteInt(0, EncodingAdapterHelper.Instance.PacketCodeSize);

                ProceedReceiveBufferActions(client, msg.channelId, buffer);
                // Receipt time is updated after dispatch, for every message from a known client.
                client.UnityClient.LastRecievedTime = Time.time;
            }
        }

        #endregion

        void OnDestroy()
        {
            // Unhooks the round-start refresh only if the RoundManager still exists.
            if (IsServer && null != RoundManager.Instance)
            {
                RoundManager.Instance.RoundStartEvent -= UpdatePlayersInfos;
            }
        }

        #endregion
    }
}
