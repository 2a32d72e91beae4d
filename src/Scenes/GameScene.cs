using Assets.Network.Encode.Adapters;
using Network;
using Network.NetworkStats;
using TelraRio.Character;
using TelraRio.Character.Input;
using TelraRio.Network;
using TelraRio.Network.Shooting;
using UnityEngine;

namespace Scenes
{
    /// <summary>
    /// The Game scene: the encoding registry and the managers the network states rest on.
    /// </summary>
    public static class GameScene
    {
        public static void Build()
        {
            var network = new GameObject("NetworkManager");
            var networkManager = network.AddComponent<CustomNetworkManager>();
            networkManager.maxConnections = networkManager.MaxPlayerPerRoomEver + 1;

            var encoding = new GameObject("Encoding");
            encoding.AddComponent<NetworkStatsManager>();
            encoding.AddComponent<EncodingHelperManager>().CustomNetworkManager = networkManager;
            encoding.AddComponent<EncodingAdapterHelper>();
            encoding.AddComponent<DataEncoder>();
            AddAdapters(encoding);

            new GameObject("Input").AddComponent<InputManager>();
            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraManager>();
        }

        /// <summary>
        /// An adapter's id is its place in this list, so the states that get confirmed come first: a
        /// ConfirmMessage carries the adapter id in 5 bits.
        /// </summary>
        private static void AddAdapters(GameObject registry)
        {
            registry.AddComponent<OnSceneLoadStateEncodingAdapter>();
            registry.AddComponent<NPCSpawnStateEncodingAdapter>();
            registry.AddComponent<VehicleSpawnStateEncodingAdapter>();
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
