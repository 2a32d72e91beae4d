/*
 * Tracks player avatars on both sides of the connection. On the server, a client's
 * AvatarRegisterState creates an avatar at a free respawn point, bound to that client, and later
 * resurrect requests move and revive it. On a client, Update resends the registration each second
 * until the server's spawn arrives through SpawnAvatar, which marks the local avatar. CreateAvatar
 * and RemoveAvatar keep AvatarList, NPlayers, IdToPlayer and StateProcesorList in step, while the
 * ServerOnly maps add the client links on the server. Network handlers are hooked in
 * OnNetworkActive, either at Awake or when the network becomes active.
 */
using System.Collections.Generic;
using System.Linq;
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.Character.Stats;
using TelraRio.Network.NState;
using UnityEngine;

namespace TelraRio.Network
{
    /// <summary>
    /// Keeps the players' avatars. The server spawns one for each client that registers and
    /// resurrects it on request; a client spawns the avatars the server announces and registers its
    /// own until the server has spawned it. Maps ids, players, clients and processors to each other.
    /// </summary>
    public class AvatarManager : MonoBehaviour
    {
        /// <summary>
        /// Seconds between a client's repeated registration messages.
        /// </summary>
        private const float RegisterResendInterval = 1f;

        private static AvatarManager instance;

        public GameObject AvatarPrefab;
        public List<AvatarRespawnPoint> AvatarRespawnPoints = new List<AvatarRespawnPoint>();

        public bool DebugShowRespawnPoints;
        public bool DebugShowUsedPointsStatus;
        public float DebugRespawnPointSize = 0.5f;

        /// <summary>
        /// Filled only on the server when a client registers, and cleared for that client on
        /// disconnect.
        /// </summary>
        public Dictionary<ClientId, NPlayer> ServerOnlyAvatarList = new Dictionary<ClientId, NPlayer>();
        public Dictionary<ushort, ClientId> ServerOnlyClientByAvatarId = new Dictionary<ushort, ClientId>();
        public Dictionary<Player, NPlayer> NPlayers = new Dictionary<Player, NPlayer>();
        public Dictionary<ushort, Player> IdToPlayer = new Dictionary<ushort, Player>();
        public Dictionary<ushort, NPlayer> AvatarList = new Dictionary<ushort, NPlayer>();
        /// <summary>
        /// Per avatar id, the false key holds the AvatarStateProcessor and the true key the
        /// CharacterStateProcessor that input frames are applied to.
        /// </summary>
        public Dictionary<ushort, Dictionary<bool, BaseNStateProcessor>> StateProcesorList = new Dictionary<ushort, Dictionary<bool, BaseNStateProcessor>>();
        /// <summary>
        /// Meaningful only while hasLocalAvatar is set; IsLocal checks both.
        /// </summary>
        public ushort LocalId;

        /// <summary>
        /// Set by SpawnAvatar for the local avatar; once set, Update stops sending registrations.
        /// </summary>
        private bool hasLocalAvatar;
        private float nextRegisterTime;

        public static AvatarManager Instance
        {
            get
            {
                if (!instance)
                    instance = FindObjectOfType<AvatarManager>();
                return instance;
            }
        }

        #region MonoBehaviour

        private void Awake()
        {
            instance = this;
            // Respawn points come from children only when none were assigned beforehand.
            if (AvatarRespawnPoints.Count == 0)
                AvatarRespawnPoints.AddRange(GetComponentsInChildren<AvatarRespawnPoint>());

            // Either handles the active network now or waits for the event, so the handlers are
            // hooked whichever starts first.
            if (ClientManager.IsNetworkActiv)
                OnNetworkActive();
            else
                ClientManager.Instance.OnNetworkActiveEvent += OnNetworkActive;
        }

        private void Update()
        {
            // A client registers its avatar until the server has spawned it.
            if (!ClientManager.IsNetworkActiv || ClientManager.IsServer || hasLocalAvatar || Time.time < nextRegisterTime)
                return;
            // Registration waits for the scene so the spawned avatar has a loaded world.
            if (!NetworkSceneManager.Instance.SceneIsLoaded())
                return;

            // Example: a registration sent at time 10 allows the next one at 11 if no spawn has
            // arrived by then.
            nextRegisterTime = Time.time + RegisterResendInterval;
            var state = new AvatarRegisterState
            {
                NickName = PlayerAccountInfoManager.Nickname,
                CharacterItemId = StatsProfile.CharacterItemId,
                SkinItemId = StatsProfile.SkinItemId
            };
            ClientManager.Instance.SendMessageToServer(state, Channel.Reliable);
        }

        #endregion

        #region Avatars

        public bool IsLocal(ushort id)
        {
            return hasLocalAvatar && id == LocalId;
        }

        public bool IsLocal(Player player)
        {
            NPlayer nPlayer;
            // A null player or one without an avatar entry is never local.
            return player != null && NPlayers.TryGetValue(player, out nPlayer) && IsLocal(nPlayer.Id);
        }

        /// <summary>
        /// Client: creates the avatar announced by the server, or refreshes it when it exists.
        /// </summary>
        public void SpawnAvatar(ClientId client, bool isLocal, ushort id, int characterItemId, string nickName, int skinItemId, ushort connectionId = 0)
        {
            NPlayer nPlayer;
            // An existing id is reused; it is re-initialised only when the character or skin
            // changes, so a changed nickname alone is not applied here.
            if (!AvatarList.TryGetValue(id, out nPlayer))
            {
                nPlayer = CreateAvatar(id, characterItemId, nickName, skinItemId, Vector3.zero, Quaternion.identity);
            }
            else if (nPlayer.CharacterItemId != characterItemId || nPlayer.SkinItemId != skinItemId)
            {
                InitAvatar(nPlayer, characterItemId, nickName, skinItemId);
            }

            // The connection id is what RemoveDepartedAvatar matches on when a client leaves.
            nPlayer.ConnectionId = connectionId;

            if (isLocal)
            {
                LocalId = id;
                hasLocalAvatar = true;
            }
            // Only the local avatar's processors get the client; everyone else's get null.
            SetClient(nPlayer, isLocal ? client : null);
        }

        /// <summary>
        /// Client: asks the server to bring the dead local avatar back, as the profile's character and skin.
        /// </summary>
        public void SendReadyToResurect()
        {
            // Only a dead local avatar can ask to be resurrected.
            if (!hasLocalAvatar || !AvatarList.ContainsKey(LocalId) || !AvatarList[LocalId].Player.IsDead)
                return;

            var state = new AvatarReadyToResurectState
            {
                Id = LocalId,
                CharacterItemId = StatsProfile.CharacterItemId,
                SkinItemId = StatsProfile.SkinItemId,
                SpawnPointId = 0
            };
            ClientManager.Instance.SendMessageToServer(state, Channel.Reliable);
        }

        public void DieOnClient(Player player)
        {
            player.Die();
        }

        public void ResurrectAvatar(Player player)
        {
            player.Resurrect();
        }

        private NPlayer CreateAvatar(ushort id, int characterItemId, string nickName, int skinItemId, Vector3 position, Quaternion rotation)
        {
            Debug.LogFormat("Avatar {0} spawned: {1}", id, nickName);
            // The avatar is created inactive-agnostic at the given pose; its components are looked
            // up once and kept in NPlayer.
            var avatar = Instantiate(AvatarPrefab, position, rotation);
            var nPlayer = new NPlayer
            {
                Id = id,
                AvatarGameObject = avatar,
                Player = avatar.GetComponent<Player>(),
                SpawnAvatarPriorityController = avatar.GetComponent<SpawnAvatarPriorityController>(),
                RagdollStateProcessor = avatar.GetComponentInChildren<AvatarRagdollStateProcessor>(),
                AvatarVehicleStateProcerssor = avatar.GetComponentInChildren<AvatarVehicleStateProcerssor>(),
                InventoryStateProcessor = avatar.GetComponentInChildren<InventoryStateProcessor>(),
                AbilityStateProcessor = avatar.GetComponentInChildren<AbilityStateProcessor>(),
                Initializer = avatar.GetComponent<PlayerInitializer>()
            };
            InitAvatar(nPlayer, characterItemId, nickName, skinItemId);

            // Dictionary.Add throws on a key already present, so the id must be new; SpawnAvatar
            // checks AvatarList first and the server takes ids from IdManager.
            AvatarList.Add(id, nPlayer);
            NPlayers.Add(nPlayer.Player, nPlayer);
            IdToPlayer.Add(id, nPlayer.Player);
            StateProcesorList.Add(id, new Dictionary<bool, BaseNStateProcessor>
            {
                { false, avatar.GetComponent<AvatarStateProcessor>() },
                { true, avatar.GetComponent<CharacterStateProcessor>() }
            });
            return nPlayer;
        }

        private void InitAvatar(NPlayer nPlayer, int characterItemId, string nickName, int skinItemId)
        {
            nPlayer.CharacterItemId = characterItemId;
            nPlayer.SkinItemId = skinItemId;
            nPlayer.Player.NickName = nickName;
            // The initializer is optional; without one only the data fields and nickname change.
            if (nPlayer.Initializer)
                nPlayer.Initializer.Init(characterItemId, skinItemId);

            // Spawn messages announce the avatar with the selector's items.
            var selector = nPlayer.AvatarGameObject.GetComponent<CharacterSelector>();
            if (selector)
            {
                selector.CurrentCharacterItemId = characterItemId;
                selector.CurrentSkinItemId = skinItemId;
            }
        }

        private void SetClient(NPlayer nPlayer, ClientId client)
        {
            // The true argument includes inactive children, so every processor under the avatar
            // gets the same client.
            foreach (var processor in nPlayer.AvatarGameObject.GetComponentsInChildren<BaseNStateProcessor>(true))
            {
                processor.SetClient(client);
            }
        }

        /// <summary>
        /// Server handler for a disconnecting client; unknown clients are ignored.
        /// </summary>
        private void RemoveAvatar(ClientId client)
        {
            NPlayer nPlayer;
            if (!ServerOnlyAvatarList.TryGetValue(client, out nPlayer))
                return;

            ServerOnlyAvatarList.Remove(client);
            ServerOnlyClientByAvatarId.Remove(nPlayer.Id);
            RemoveAvatar(nPlayer);
        }

        /// <summary>
        /// Client: the server destroyed a departed player's Client, so its avatar goes as on the server.
        /// </summary>
        private void RemoveDepartedAvatar(ClientId client)
        {
            // Clients have no client-to-avatar map, so the avatar is found by connection id;
            // nothing is removed when none matches.
            var nPlayer = AvatarList.Values.FirstOrDefault(item => item.ConnectionId == client.UnityClient.ConnectionId);
            if (nPlayer != null)
                RemoveAvatar(nPlayer);
        }

        private void RemoveAvatar(NPlayer nPlayer)
        {
            // Clears the avatar from all four shared maps before destroying its object.
            AvatarList.Remove(nPlayer.Id);
            NPlayers.Remove(nPlayer.Player);
            IdToPlayer.Remove(nPlayer.Id);
            StateProcesorList.Remove(nPlayer.Id);
            Destroy(nPlayer.AvatarGameObject);
        }

        /// <summary>
        /// The requested point if it is free, else a random free point, else any point.
        /// </summary>
        private Transform GetRespawnPoint(int pointId)
        {
            // Without respawn points the manager's own transform is used and nothing is marked.
            if (AvatarRespawnPoints.Count == 0)
                return transform;

            AvatarRespawnPoint point;
            // An out-of-range id such as -1, or a taken point, falls to the random choice.
            if (pointId >= 0 && pointId < AvatarRespawnPoints.Count && AvatarRespawnPoints[pointId].IsAvaibleToSpawn)
            {
                point = AvatarRespawnPoints[pointId];
            }
            else
            {
                var free = AvatarRespawnPoints.Where(item => item.IsAvaibleToSpawn).ToList();
                // When every point is taken, any point may be chosen.
                var points = free.Count > 0 ? free : AvatarRespawnPoints;
                point = points[Random.Range(0, points.Count)];
            }
            // Marks the chosen point used, which affects IsAvaibleToSpawn for later requests.
            point.ObjectSpawnedOnPoint();
            return point.transform;
        }

        #endregion

        #region Server

        private void OnNetworkActive()
        {
            // Clients only need to drop avatars of departed players.
            if (!ClientManager.IsServer)
            {
                ClientManager.Instance.OnClientDisconnectEvent += RemoveDepartedAvatar;
                return;
            }

            // Spawn confirmations from clients are routed by the SpawnAvatarState encoder id.
            ConfirmManager.Instance.SubscribeToConfirmMessage(DataEncoder.Instance.GetEncoderIdByType(typeof(SpawnAvatarState)), RecieveSpawnConfirmState);
            ClientManager.Instance.OnClientConnectEvent += OnClientConnect;
            ClientManager.Instance.OnClientDisconnectEvent += RemoveAvatar;
            // Clients that connected before the network became active are subscribed here.
            foreach (var client in ClientManager.Instance.NetworkClients)
            {
                OnClientConnect(client);
            }
        }

        private void OnClientConnect(ClientId client)
        {
            ClientManager.Instance.SubscribeToMessageAction(client, ReceiveAvatarRegisterState, typeof(AvatarRegisterState));
            ClientManager.Instance.SubscribeToMessageAction(client, ReceiveAvatarReadyToResurectState, typeof(AvatarReadyToResurectState));
            ClientManager.Instance.SubscribeToMessageAction(client, ReceiveCharacterState, typeof(CharacterState));
        }

        private void RecieveSpawnConfirmState(ClientId client, ConfirmMessage confirmMessage)
        {
            NPlayer nPlayer;
            // Confirmations for unknown avatar ids are ignored.
            if (AvatarList.TryGetValue(confirmMessage.ObjectId, out nPlayer))
                nPlayer.SpawnAvatarPriorityController.OnConfirmRecievedAction(client);
        }

        /// <summary>
        /// A client's input frame moves that client's avatar.
        /// </summary>
        private void ReceiveCharacterState(IEncodable stateEntity, ClientId client, bool fromServer)
        {
            var state = stateEntity as CharacterState;
            NPlayer nPlayer;
            // Input is applied only to the avatar owned by the sending client.
            if (state == null || !ServerOnlyAvatarList.TryGetValue(client, out nPlayer))
                return;

            ((CharacterStateProcessor)StateProcesorList[nPlayer.Id][true]).ApplyInputState(state);
        }

        private void ReceiveAvatarRegisterState(IEncodable stateEntity, ClientId client, bool fromServer)
        {
            var state = stateEntity as AvatarRegisterState;
            // Ignores the local player's own client and any client that already has an avatar, so
            // repeated registrations create one avatar.
            if (state == null || client.isLocalPlayer || ServerOnlyAvatarList.ContainsKey(client))
                return;

            // -1 is never a valid index, so a random free point is always picked.
            var point = GetRespawnPoint(-1);
            var nPlayer = CreateAvatar(IdManager.GetId(), state.CharacterItemId, state.NickName, state.SkinItemId, point.position, point.rotation);
            nPlayer.ServerOnlyClient = client;
            ServerOnlyAvatarList.Add(client, nPlayer);
            ServerOnlyClientByAvatarId.Add(nPlayer.Id, client);
            SetClient(nPlayer, client);

            // These controllers are started here rather than by the network active event.
            var avatarPriority = nPlayer.AvatarGameObject.GetComponent<AvatarPriorityController>();
            if (avatarPriority)
                avatarPriority.SpecificInit();
            var inventoryPriority = nPlayer.AvatarGameObject.GetComponent<InventoryPriorityController>();
            if (inventoryPriority)
                inventoryPriority.SpecificInit();
        }

        private void ReceiveAvatarReadyToResurectState(IEncodable stateEntity, ClientId client, bool fromServer)
        {
            var state = stateEntity as AvatarReadyToResurectState;
            NPlayer nPlayer;
            // Only a dead avatar owned by the sender is revived; other requests are dropped.
            if (state == null || !ServerOnlyAvatarList.TryGetValue(client, out nPlayer) || !nPlayer.Player.IsDead)
                return;

            // The nickname is kept; only character and skin follow the request.
            if (nPlayer.CharacterItemId != state.CharacterItemId || nPlayer.SkinItemId != state.SkinItemId)
            {
                InitAvatar(nPlayer, state.CharacterItemId, nPlayer.Player.NickName, state.SkinItemId);
                // The new character and skin reach the clients in a spawn they confirm again.
                nPlayer.SpawnAvatarPriorityController.ClearConfirm();
            }

            // The requested point if free, else a random free one, else any point.
            var point = GetRespawnPoint(state.SpawnPointId);
            nPlayer.AvatarGameObject.transform.position = point.position;
            nPlayer.AvatarGameObject.transform.rotation = point.rotation;
            ResurrectAvatar(nPlayer.Player);
        }

        #endregion
    }
}
