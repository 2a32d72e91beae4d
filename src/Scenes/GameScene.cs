/*
 * Builds the Game scene from code. Build first creates the encoding registry and network root,
 * then the managers, the avatar manager with its spawn points and avatar prefab, the world, and
 * the canvas with its panels, and last input, camera and debug. The order matters because
 * AddComponent runs Awake at once on an active object, and several components look for each other
 * there or in OnEnable. Every UI element comes from Ui, which gives it a RectTransform under its
 * parent and keeps its local layout.
 */
using Assets.Network.Encode.Adapters;
using Network;
using Network.NetworkStats;
using Assets.Network;
using TelraRio;
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.Character.Input;
using TelraRio.Network;
using TelraRio.GlobalComponent;
using TelraRio.Network.Shooting;
using TelraRio.Network.NState;
using TelraRio.Weapon;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace Scenes
{
    /// <summary>
    /// The Game scene: the encoding registry and the managers the network states rest on.
    /// </summary>
    public static class GameScene
    {
        public static void Build()
        {
            // AddEncoding returns the helper, which then gets the network root's manager, so
            // encoding and networking are linked before anything else exists.
            AddEncoding().CustomNetworkManager = NetworkRoot.Build();

            var managers = new GameObject("Managers");
            managers.AddComponent<MainThreadExecuter>();
            managers.AddComponent<ConfirmManager>();
            managers.AddComponent<PingChecker>().SendInterval = 1f;
            // ReplicationManager turns its own GameObject off on a server.
            new GameObject("Replication").AddComponent<ReplicationManager>();
            // NPackagePacker turns its own GameObject off on a client.
            new GameObject("PackagePacker").AddComponent<NPackagePacker>().PriorityMultiplierParameter = 0.5f;
            managers.AddComponent<StashManager>();
            managers.AddComponent<PoolManager>();
            managers.AddComponent<TextUtils>();
            // The respawn points are children of the avatar manager, which collects them in Awake.
            var avatars = new GameObject("Avatars");
            // Puts the four points at the corners in x and z: i = 0 to 3 give (-10, -10), (10,
            // -10), (-10, 10) and (10, 10), with even i on the left and i below 2 at the back.
            for (int i = 0; i < 4; i++)
            {
                var point = new GameObject("RespawnPoint" + i);
                point.transform.SetParent(avatars.transform, false);
                point.transform.position = new Vector3(i % 2 == 0 ? -10f : 10f, 0f, i < 2 ? -10f : 10f);
                // A trigger collider reports overlaps but does not block other bodies.
                var sensor = point.AddComponent<SphereCollider>();
                sensor.isTrigger = true;
                point.AddComponent<AvatarRespawnPoint>();
            }
            // Adding AvatarManager runs its Awake immediately, which is why the points were
            // parented first; the prefab is assigned only after that Awake.
            avatars.AddComponent<AvatarManager>().AvatarPrefab = AvatarPrefab();
            // The world managers must exist before the next line, which finds the VehiclesManager
            // with FindObjectOfType.
            LocationScene.AddWorldManagers();
            // The avatar's vehicle form is the location's jeep.
            avatars.GetComponent<AvatarManager>().AvatarPrefab.GetComponent<TelraRio.Vehicle.Transformer>().VehiclePrefab = Object.FindObjectOfType<TelraRio.Vehicle.VehiclesManager>().VehiclePrefabs[0];

            var canvas = new GameObject("Canvas");
            canvas.AddComponent<RectTransform>();
            var ui = canvas.AddComponent<UIGame>();
            ui.WaitPanel = new GameObject("WaitPanel");
            ui.WaitPanel.AddComponent<RectTransform>();
            ui.WaitPanel.transform.SetParent(canvas.transform, false);
            ui.WaitPanel.AddComponent<Image>();
            ui.WaitPanel.SetActive(false);
            ui.DeathPanel = Ui("DeathPanel", canvas);
            Ui("Message", ui.DeathPanel).AddComponent<Text>().text = "You died";
            var respawn = Ui("Respawn", ui.DeathPanel);
            // AvatarManager.Instance is read at click time, not at build time.
            respawn.AddComponent<Button>().onClick.AddListener(() => AvatarManager.Instance.SendReadyToResurect());
            Ui("Text", respawn).AddComponent<Text>().text = "Respawn";
            ui.DeathPanel.SetActive(false);
            // The local player asks the server to turn it into its vehicle, or back: it leaves the vehicle at once.
            var vehicle = Ui("Vehicle", canvas);
            vehicle.AddComponent<Button>().onClick.AddListener(() =>
            {
                var player = PlayerInteractionsManager.LocalPlayer;
                // With no local player the click does nothing.
                if (!player)
                    return;
                // Relies on the local player having the RemoteControllerCharacter that
                // AvatarPrefab adds.
                var controller = player.GetComponent<RemoteControllerCharacter>();
                controller.GetInVehicle = player.InteractVehicleStatus == PlayerInteractVehicleStatus.OutVehicle;
                controller.GetOutVehicle = !controller.GetInVehicle;
                if (controller.GetOutVehicle)
                    PlayerInteractionsManager.Instance.GetOutFromVehicle(player, true, false);
            });
            Ui("Text", vehicle).AddComponent<Text>().text = "Vehicle";

            AddChat(canvas);
            AddNetworkStatus(canvas);
            // The rounds and combat builders run after the avatar prefab is complete, and combat
            // gets that finished prefab.
            GameRounds.Build(managers, canvas);
            GameCombat.Build(managers, avatars.GetComponent<AvatarManager>().AvatarPrefab);

            new GameObject("Input").AddComponent<InputManager>();
            var camera = new GameObject("Main Camera");
            camera.AddComponent<CameraManager>();
            var debug = managers.AddComponent<DebugManager>();
            debug.Camera = camera.AddComponent<Camera>();
            debug.DebugInfoPrefab = EngineLoop.NewPrefab("DebugInfo");
            debug.DebugInfoPrefab.AddComponent<Text>();
        }

        /// <summary>
        /// A player's avatar: its body, weapons and inventory, the input it moves by, and the processors and
        /// priority controllers that spawn it and replicate it to every client.
        /// </summary>
        private static GameObject AvatarPrefab()
        {
            var avatar = EngineLoop.NewPrefab("Avatar");
            // No ground here to stand on: the avatar keeps its height.
            avatar.AddComponent<Rigidbody>().useGravity = false;
            avatar.AddComponent<CapsuleCollider>();
            // The NavMeshAgent is added disabled, so it does not steer the avatar by itself.
            avatar.AddComponent<NavMeshAgent>().enabled = false;
            avatar.AddComponent<CharacterAnimationController>();
            var weapons = avatar.AddComponent<WeaponController>();
            var hand = new GameObject("Hand");
            hand.transform.SetParent(avatar.transform, false);
            var melee = hand.AddComponent<MeleeWeapon>();
            melee.WeaponType = WeaponType.Melee;
            weapons.Weapons = new TelraRio.Weapon.Weapon[] { AvatarWeapon(avatar, "Pistol"), AvatarWeapon(avatar, "Rifle"), melee };
            avatar.AddComponent<InventoryController>();
            avatar.AddComponent<AbilityController>();
            avatar.AddComponent<TelraRio.Vehicle.Transformer>();
            var player = avatar.AddComponent<Player>();
            // The body left on death: one rigid piece, which stays at the height it fell at.
            player.RagdollPrefab = EngineLoop.NewPrefab("AvatarRagdoll");
            player.RagdollPrefab.AddComponent<Rigidbody>().useGravity = false;
            avatar.AddComponent<CharacterSelector>();
            avatar.AddComponent<PlayerInitializer>();
            avatar.AddComponent<RemoteControllerCharacter>();
            var spawn = avatar.AddComponent<SpawnAvatarPriorityController>();
            spawn.normalProcessor = avatar.AddComponent<SpawnAvatarStateProcessor>();
            spawn.specificProcessor = avatar.AddComponent<SpecificSpawnAvatarStateProcessor>();
            // Spawning and ongoing state are replicated by separate priority controllers, each
            // given the processors on this same object.
            var state = avatar.AddComponent<AvatarPriorityController>();
            state.normalProcessor = avatar.AddComponent<AvatarStateProcessor>();
            state.specificProcessor = avatar.AddComponent<CharacterStateProcessor>();
            avatar.AddComponent<InventoryPriorityController>().specificProcessor = avatar.AddComponent<InventoryStateProcessor>();
            avatar.AddComponent<AbilityStatePriorityController>().normalProcessor = avatar.AddComponent<AbilityStateProcessor>();
            avatar.AddComponent<AvatarRagdollPriorityController>().normalProcessor = avatar.AddComponent<AvatarRagdollStateProcessor>();
            avatar.AddComponent<AvatarVehiclePriorityController>().normalProcessor = avatar.AddComponent<AvatarVehicleStateProcerssor>();
            return avatar;
        }

        private static TelraRio.Weapon.Weapon AvatarWeapon(GameObject avatar, string name)
        {
            var weapon = new GameObject(name);
            weapon.transform.SetParent(avatar.transform, false);
            var ranged = weapon.AddComponent<RangedWeapon>();
            // Each ranged weapon starts with 12 rounds loaded and 48 in reserve.
            ranged.AmmoInCartridgeCount = 12;
            ranged.AmmoOutOfCartridgeCount = 48;
            return ranged;
        }

        /// <summary>
        /// The chat: its messages, the input field and the send button.
        /// </summary>
        private static void AddChat(GameObject canvas)
        {
            var chatPanel = Ui("Chat", canvas);
            var chat = chatPanel.AddComponent<ChatManager>();
            chat.ContentTransform = Ui("Messages", chatPanel).transform;
            chat.TextField = Ui("Input", chatPanel).AddComponent<InputField>();
            chat.SendButton = Ui("Send", chatPanel).AddComponent<Button>();
            Ui("Text", chat.SendButton.gameObject).AddComponent<Text>().text = "Send";
            // The message template is a prefab holding only a RectTransform and a Text.
            chat.MessagePrefab = EngineLoop.NewPrefab("Message");
            chat.MessagePrefab.AddComponent<RectTransform>();
            chat.MessagePrefab.AddComponent<Text>();
            AddLastMessages(chatPanel, chat);
        }

        /// <summary>
        /// The last messages of other players, on a panel that stretches open over the chat when one comes in.
        /// </summary>
        private static void AddLastMessages(GameObject chatPanel, ChatManager chat)
        {
            var area = (RectTransform)Ui("LastMessagesArea", chatPanel).transform;
            // Anchors the area to the chat's bottom-left corner with zero inset on both edges, 300
            // wide and 90 high.
            area.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 300);
            area.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 90);
            var panel = Ui("LastMessages", area.gameObject);
            chat.LastMessageContentTransform = panel.transform;
            chat.LastMessageAniamtor = panel.AddComponent<PanelStretchAnimation>();
            chat.LastMessageAniamtor.Parent = area;
        }

        /// <summary>
        /// The network status panel: connected or not, server or client, players, ping, each connection's traffic, and its button.
        /// </summary>
        private static void AddNetworkStatus(GameObject canvas)
        {
            var panel = Ui("NetworkStatus", canvas);
            var status = panel.AddComponent<UINetworkStatus>();
            // FastConnector's Awake runs inside AddComponent, while IsLAN and ServerOnEditor still
            // hold their default false, so LAN and OnEditor are published as false.
            status.Connector = panel.AddComponent<FastConnector>();
            status.StatusText = Ui("Status", panel).AddComponent<Text>();
            status.StatusTextTwo = Ui("Role", panel).AddComponent<Text>();
            status.PlayerCountText = Ui("Players", panel).AddComponent<Text>();
            status.PingValueText = Ui("Ping", panel).AddComponent<Text>();
            status.TrafficText = Ui("Traffic", panel).AddComponent<Text>();
            status.IsLANToggle = Ui("LAN", panel).AddComponent<Toggle>();
            status.IsServerToggle = Ui("Server", panel).AddComponent<Toggle>();
            var button = Ui("Button", panel);
            status.Button = button.transform;
            // A click goes straight to UINetworkStatus.ProceedButtonAction; the label is the Text
            // child made next.
            button.AddComponent<Button>().onClick.AddListener(status.ProceedButtonAction);
            status.ButtonText = Ui("Text", button).AddComponent<Text>();
        }

        private static GameObject Ui(string name, GameObject parent)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            // With worldPositionStays false the child keeps its local defaults instead of being
            // offset to make up for the parent's transform.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// The encoding registry; it comes before the network root, whose ClientManager reads NetworkStatsManager in OnEnable.
        /// </summary>
        public static EncodingHelperManager AddEncoding()
        {
            var encoding = new GameObject("Encoding");
            // Messages are counted by type for the status panel, which only a debug build shows.
            encoding.AddComponent<NetworkStatsManager>().GatherEntityTypeSats = Debug.isDebugBuild;
            var helper = encoding.AddComponent<EncodingHelperManager>();
            encoding.AddComponent<EncodingAdapterHelper>();
            encoding.AddComponent<DataEncoder>();
            AddAdapters(encoding);
            return helper;
        }

        /// <summary>
        /// An adapter's id is its place in this list, so the states that get confirmed come first: a
        /// ConfirmMessage carries the adapter id in 5 bits.
        /// </summary>
        private static void AddAdapters(GameObject registry)
        {
            // Ids follow the order of these calls, so inserting or moving an entry changes the id
            // of every later adapter, and all peers must build the same list.
            registry.AddComponent<OnSceneLoadStateEncodingAdapter>();
            registry.AddComponent<NPCSpawnStateEncodingAdapter>();
            registry.AddComponent<VehicleSpawnStateEncodingAdapter>();
            // Five bits hold ids 0 to 31, so any adapter a ConfirmMessage refers to must be among
            // the first 32 of these 38 entries.
            registry.AddComponent<ConfirmMessageEncodingAdapter>();
            registry.AddComponent<PingEncodingAdapter>();
            registry.AddComponent<PlayerRegisterAdapter>();
            registry.AddComponent<PlayerAcceptedAdapter>();
            registry.AddComponent<SpawnAvatarEncodingAdapter>();
            registry.AddComponent<AvatarRegisterStateEncodingAdapter>();
            registry.AddComponent<ConnectStateEncodingAdapter>();
            registry.AddComponent<ChatMessageStateEncodingAdapter>();
            registry.AddComponent<RoundStateEncodingAdapter>();
            registry.AddComponent<StatisticsEncodingAdapter>();
            registry.AddComponent<FragEncodingAdapter>();
            registry.AddComponent<AvatarReadyToResurectStateEncodingAdapter>();
            registry.AddComponent<PickupSpawnerStateEncodingAdapter>();
            registry.AddComponent<PickupTakedStateEncodingAdapter>();
            registry.AddComponent<InventoryStateEncodingAdapter>();
            registry.AddComponent<AbilityStateEncodingAdapter>();
            registry.AddComponent<MeleeHitEncodingAdapter>();
            registry.AddComponent<ShootMissEncodingAdapter>();
            registry.AddComponent<ShootTargetEncodingAdapter>();
            registry.AddComponent<ShootHitEncodingAdapter>();
            registry.AddComponent<ShootProjectileEncodingAdapter>();
            registry.AddComponent<AvatarVehicleStateEncodingAdapter>();
            registry.AddComponent<TurretStateEncodingAdapter>();
            registry.AddComponent<AvatarEncodingAdapter>();
            registry.AddComponent<CharacterStateEncodingAdapter>();
            registry.AddComponent<CharacterStateCallbackEncodingAdapter>();
            registry.AddComponent<AvatarRagdollEncodingAdapter>();
            registry.AddComponent<NPCEncodingAdapter>();
            registry.AddComponent<SmartNPCEncodingAdapter>();
            registry.AddComponent<RagdollNPCEncodingAdapter>();
            registry.AddComponent<PdoEncodingAdapter>();
            registry.AddComponent<ProjectileEncodingAdapter>();
            registry.AddComponent<VehicleStateEncodingAdapter>();
            registry.AddComponent<VehicleClientStateEncodingAdapter>();
            registry.AddComponent<VehicleClientCallbackStateEncodingAdapter>();
        }
    }
}
