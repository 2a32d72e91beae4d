using TelraRio;
using TelraRio.Enemy;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.NState;
using TelraRio.Network.Shooting;
using TelraRio.PickUps;
using TelraRio.Vehicle;
using TelraRio.Weapon;
using UnityEngine;

namespace Scenes
{
    /// <summary>
    /// A location, loaded over the Game scene, and the world's managers the Game scene holds (states for the world may
    /// reach a client before its location has loaded). A location holds vehicles, NPCs, pickup spawners and props;
    /// the server gives the vehicles and NPCs their ids and a client shows those the server announces. The two
    /// locations hold the same things, laid out mirrored.
    /// </summary>
    public static class LocationScene
    {
        /// <summary>
        /// The Game scene's world managers, with the prefabs they spawn.
        /// </summary>
        public static void AddWorldManagers()
        {
            new GameObject("Sectors").AddComponent<SectorManager>();
            new GameObject("Pickups").AddComponent<PickUpManager>();
            var shooting = new GameObject("Shooting").AddComponent<NetworkShootManager>();
            shooting.SourceColliderPrefab = HitSourcePrefab();
            shooting.ProjectilePrefabs = new Projectile[] { RocketPrefab() };
            shooting.TracerLinks = new NetworkShootManager.TracerLink[0];
            new GameObject("Vehicles").AddComponent<VehiclesManager>().VehiclePrefabs = new[] { VehiclePrefab() };
            var ragdoll = RagdollPrefab();
            new GameObject("NPCs").AddComponent<NPCNetworkManager>().NPCs = new[]
            {
                NpcPrefab("Pedestrian", NPCList.Pedestrian, BaseNPC.NPCControllerType.Simple, ragdoll),
                NpcPrefab("Soldier", NPCList.Soldier, BaseNPC.NPCControllerType.Smart, ragdoll)
            };
        }

        public static void Build(Locations location)
        {
            float side = location == Locations.Location2 ? -1f : 1f;

            var jeep = VehiclesManager.Instance.VehiclePrefabs[0];
            Place(jeep, "PoliceJeep", new Vector3(16f, 0f, 10f * side));
            Place(jeep, "PoliceJeep", new Vector3(-16f, 0f, 10f * side));
            var npcs = NPCNetworkManager.Instance.NPCs;
            Place(npcs[0], "Pedestrian", new Vector3(6f, 0f, -6f * side));
            Place(npcs[1], "Soldier", new Vector3(-6f, 0f, -6f * side));

            var money = MoneyPrefab();
            PickupSpawner(1, money, new Vector3(0f, 0f, 8f * side));
            PickupSpawner(2, money, new Vector3(4f, 0f, 8f * side));

            for (ushort id = 1; id <= 3; id++)
            {
                Prop(id, new Vector3(id * 2f - 4f, 0f, 15f * side));
            }
        }

        private static void Place(Component prefab, string name, Vector3 position)
        {
            Object.Instantiate(prefab, position, Quaternion.identity).name = name;
        }

        /// <summary>
        /// A jeep: its body, health with smoke and wreck, the driver's seat, its controllers and what replicates it.
        /// </summary>
        private static DrivableVehicle VehiclePrefab()
        {
            var go = EngineLoop.NewPrefab("PoliceJeep");
            var body = go.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.drag = 1f;
            go.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4f);
            var vehicle = go.AddComponent<DrivableVehicle>();
            vehicle.VehicleSpecificPrefab.Name = VehicleList.PoliceJeep;
            vehicle.MainRigidbody = body;
            var status = go.AddComponent<VehicleStatus>();
            status.Health.Max = status.Health.Current = 300f;
            status.Smoke = Child(go, "Smoke", false);
            status.DestroyedObject = Child(go, "Wreck", false);
            // The seat's collider is where hits on the vehicle reach its driver.
            var seat = Child(go, "Seat", true);
            seat.AddComponent<BoxCollider>();
            seat.AddComponent<DriverVehicleStatus>();
            var controller = go.AddComponent<RemoteControllerVehicle>();
            controller.CurrentVehicle = vehicle;
            go.AddComponent<RemoteRecieverVehicle>().RemoteController = controller;
            go.AddComponent<VehicleClientStateProcessor>();
            var state = go.AddComponent<VehicleStateProcessor>();
            state.SpawnStateProccesor = go.AddComponent<VehicleSpawnStateProccesor>();
            go.AddComponent<VehiclePriorityController>().normalProcessor = state;
            go.AddComponent<VehicleSpawnPriorityController>().normalProcessor = state.SpawnStateProccesor;
            return vehicle;
        }

        /// <summary>
        /// A walking NPC: Simple ones send NPCState, Smart ones SmartNPCState with HP, dead ones their ragdoll.
        /// </summary>
        private static HumanoidNPC NpcPrefab(string name, NPCList npcName, BaseNPC.NPCControllerType type, GameObject ragdoll)
        {
            var go = EngineLoop.NewPrefab(name);
            var body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            go.AddComponent<CapsuleCollider>();
            var npc = go.AddComponent<HumanoidNPC>();
            npc.NPCName = npcName;
            npc.NPCRigidbody = body;
            npc.StatusNpc = go.AddComponent<HumanoidStatusNPC>();
            npc.StatusNpc.RagdollPrefab = ragdoll;
            go.AddComponent<RemoteControllerNPC>().ControllerType = type;
            go.AddComponent<NPCSpawnPriorityController>().normalProcessor = go.AddComponent<NPCSpawnStateProccesor>();
            go.AddComponent<NPCPriorityController>().normalProcessor = go.AddComponent<NPCStateProcessor>();
            go.AddComponent<SmartNPCPriorityController>().normalProcessor = go.AddComponent<SmartNpcStateProcessor>();
            go.AddComponent<RagdollNPCPriorityController>().normalProcessor = go.AddComponent<NPCRagdollStateProcesor>();
            return npc;
        }

        private static GameObject RagdollPrefab()
        {
            var go = EngineLoop.NewPrefab("Ragdoll");
            go.AddComponent<WakeUper>();
            var hips = Child(go, "Hips", true);
            hips.AddComponent<SphereCollider>();
            var body = hips.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.drag = 2f;
            return go;
        }

        private static Pickup MoneyPrefab()
        {
            var go = EngineLoop.NewPrefab("Money");
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<SphereCollider>().isTrigger = true;
            var pickup = go.AddComponent<Pickup>();
            pickup.Type = PickupType.Money;
            return pickup;
        }

        private static void PickupSpawner(ushort id, Pickup pickup, Vector3 position)
        {
            var go = new GameObject("PickupSpawner" + id);
            go.transform.position = position;
            var spawner = go.AddComponent<PickupSpawner>();
            spawner.StaticID = id;
            spawner.RespawnTime = 20f;
            spawner.PickupPrefab = pickup;
            spawner.StateProcessor = go.AddComponent<PickupSpawnerStateProcessor>();
            go.AddComponent<PickupSpawnerStatePriorityController>().normalProcessor = spawner.StateProcessor;
        }

        /// <summary>
        /// A crate: static until a blast throws it, then synced like a body.
        /// </summary>
        private static void Prop(ushort id, Vector3 position)
        {
            var go = new GameObject("Crate" + id);
            go.transform.position = position;
            go.AddComponent<BoxCollider>();
            var body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            body.mass = 10f;
            body.drag = 1f;
            var pdo = go.AddComponent<PseudoDynamicObject>();
            pdo.StaticId = id;
            pdo.OwnRigidbody = body;
            var processor = go.AddComponent<PdoStateProcessor>();
            processor.pdoObject = pdo;
            go.AddComponent<PdoPriorityController>().normalProcessor = processor;
        }

        /// <summary>
        /// A rocket: every client gets its pose, velocity and timer; its shooter also gets the temporary id it fired it under.
        /// </summary>
        private static Projectile RocketPrefab()
        {
            var go = EngineLoop.NewPrefab("Rocket");
            go.AddComponent<Rigidbody>().useGravity = false;
            var rocket = go.AddComponent<BallisticProjectile>();
            rocket.ProjectileKind = Projectile.Kind.Rocket;
            rocket.DetonateTime = 2f;
            var priority = go.AddComponent<ProjectilePriorityController>();
            priority.normalProcessor = go.AddComponent<ProjectileStateProcessor>();
            priority.specificProcessor = go.AddComponent<ProjectileSpecificStateProcessor>();
            return rocket;
        }

        /// <summary>
        /// What NetworkShootManager puts around a hit entity's collider.
        /// </summary>
        private static CapsuleCollider HitSourcePrefab()
        {
            var go = EngineLoop.NewPrefab("HitSource");
            go.AddComponent<NetworkHitBox>();
            return go.AddComponent<CapsuleCollider>();
        }

        private static GameObject Child(GameObject parent, string name, bool active)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.SetActive(active);
            return child;
        }
    }
}
