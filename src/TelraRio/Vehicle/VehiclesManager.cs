/*
 * Keeps two-way maps between vehicles and their network ids, plus a map of client state processors
 * by vehicle id, and wires the vehicle messages once the network is active. The server receives
 * drivers' input states and spawn confirmations; clients receive the server's results for their
 * own vehicle. Registration ties an id to a vehicle until the pool takes it back, and VehicleSpawn
 * lets a client recreate a vehicle announced by the server under the same id.
 */
using System.Collections.Generic;
using System.Linq;
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.Shooting;
using UnityEngine;

namespace TelraRio.Vehicle
{
    /// <summary>
    /// Network ids of the vehicles in play, and spawning of vehicles announced by the server.
    /// </summary>
    public class VehiclesManager : MonoBehaviour
    {
        /// <summary>
        /// Encoded with each VehicleState; Autopilot is the only controller besides None.
        /// </summary>
        public enum VehicleControllerType
        {
            None,
            Autopilot
        }

        /// <summary>
        /// Set in Awake; the last manager to wake wins.
        /// </summary>
        public static VehiclesManager Instance;

        public DrivableVehicle[] VehiclePrefabs = new DrivableVehicle[0];

        /// <summary>
        /// idToVehicle and vehicleToId must change together; both are written only in
        /// RegisterVehicle and its before-return callback.
        /// </summary>
        private readonly Dictionary<ushort, DrivableVehicle> idToVehicle = new Dictionary<ushort, DrivableVehicle>();
        private readonly Dictionary<DrivableVehicle, ushort> vehicleToId = new Dictionary<DrivableVehicle, ushort>();
        /// <summary>
        /// Keyed by vehicle id; filled and emptied only through RegisterVehicleClientProccesor and
        /// UnregisterVehicleClientProccesor.
        /// </summary>
        private readonly Dictionary<ushort, VehicleClientStateProcessor> clientProcessors = new Dictionary<ushort, VehicleClientStateProcessor>();

        private void Awake()
        {
            Instance = this;
        }

        #region Network

        private void Start()
        {
            // If the network is not up yet, the same setup runs when ClientManager raises its
            // network-active event.
            if (ClientManager.IsNetworkActiv)
            {
                OnNetworkActive();
            }
            else
            {
                ClientManager.Instance.OnNetworkActiveEvent += OnNetworkActive;
            }
        }

        private void OnNetworkActive()
        {
            // Clients only need the server's results for the vehicle they drive.
            if (!ClientManager.IsServer)
            {
                ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveVehicleClientCallbackState, typeof(VehicleClientCallbackState));
                return;
            }

            ConfirmManager.Instance.SubscribeToConfirmMessage(DataEncoder.Instance.GetEncoderIdByType(typeof(VehicleSpawnState)), RecieveSpawnConfirmState);
            ClientManager.Instance.SubscribeToMessageActionFromAllClients(RecieveVehicleClientState, typeof(VehicleClientState));
            // Each client that connects later is also subscribed on its own.
            ClientManager.Instance.OnClientConnectEvent += OnClientConnect;
        }

        private void OnClientConnect(ClientId client)
        {
            ClientManager.Instance.SubscribeToMessageAction(client, RecieveVehicleClientState, typeof(VehicleClientState));
        }

        private void RecieveSpawnConfirmState(ClientId client, ConfirmMessage confirmMessage)
        {
            // A confirmation for a vehicle already returned to the pool is ignored; a known
            // vehicle must carry a VehicleSpawnPriorityController.
            var vehicle = GetVehicleById(confirmMessage.ObjectId);
            if (vehicle)
                vehicle.GetComponent<VehicleSpawnPriorityController>().OnConfirmRecievedAction(client);
        }

        /// <summary>
        /// Server side: the driver's input for the vehicle it predicts.
        /// </summary>
        private void RecieveVehicleClientState(IEncodable state, ClientId client, bool fromServer)
        {
            var clientState = state as VehicleClientState;
            VehicleClientStateProcessor processor;
            // Dropped unless it is a VehicleClientState for a vehicle with a processor whose
            // controlling client is the sender, so a client can only drive the vehicle bound to
            // it.
            if (clientState == null || !clientProcessors.TryGetValue(clientState.Id, out processor) || processor.ControledClient != client)
                return;

            processor.SetRemote();
            processor.ApplyVehicleClientState(clientState);
        }

        /// <summary>
        /// Client side: the server's result for the local driver's inputs.
        /// </summary>
        private void RecieveVehicleClientCallbackState(IEncodable state, ClientId client, bool fromServer)
        {
            var callbackState = state as VehicleClientCallbackState;
            VehicleClientStateProcessor processor;
            if (callbackState != null && clientProcessors.TryGetValue(callbackState.Id, out processor) && processor.ControledClient != null)
                processor.ApplyEntity(callbackState);
        }

        #endregion

        /// <summary>
        /// Gives a vehicle its network id until it goes back to the pool.
        /// </summary>
        public void RegisterVehicle(DrivableVehicle vehicle, ushort id)
        {
            // Indexing overwrites, so registering an id again rebinds it without throwing.
            idToVehicle[id] = vehicle;
            vehicleToId[vehicle] = id;
            // The callback captures this id and vehicle, so returning the vehicle to the pool
            // frees exactly the pair made here.
            PoolManager.Instance.AddBeforeReturnEvent(vehicle, poolingObject =>
            {
                idToVehicle.Remove(id);
                vehicleToId.Remove(vehicle);
            });

            // A vehicle taken again from the pool comes back whole.
            if (vehicle.GetVehicleStatus())
                vehicle.GetVehicleStatus().Initialization();
            // Network registration needs the shoot manager; without it the vehicle keeps only its
            // vehicle id.
            if (NetworkShootManager.Instance && vehicle.GetVehicleStatus())
                vehicle.GetVehicleStatus().NetworkRegistration();
        }

        public ushort GetVehicleId(DrivableVehicle vehicle)
        {
            ushort id;
            // 0 for a null or unregistered vehicle, so callers treat 0 as no vehicle.
            return vehicle && vehicleToId.TryGetValue(vehicle, out id) ? id : (ushort)0;
        }

        public DrivableVehicle GetVehicleById(ushort id)
        {
            DrivableVehicle vehicle;
            // Null when the id is unknown.
            idToVehicle.TryGetValue(id, out vehicle);
            return vehicle;
        }

        public VehicleStateProcessor GetVehicleStateProcessorById(ushort id)
        {
            var vehicle = GetVehicleById(id);
            return vehicle ? vehicle.GetComponent<VehicleStateProcessor>() : null;
        }

        public bool CheckVehicleUsage(ushort id)
        {
            return idToVehicle.ContainsKey(id);
        }

        public bool CheckVehicleUsage(DrivableVehicle vehicle)
        {
            return vehicle && vehicleToId.ContainsKey(vehicle);
        }

        public IEnumerable<DrivableVehicle> GetUsedVehicles()
        {
            // A live view of the map: it changes as vehicles register or return, and enumerating
            // it while that happens throws.
            return idToVehicle.Values;
        }

        public void RegisterVehicleClientProccesor(VehicleClientStateProcessor processor, ushort id)
        {
            clientProcessors[id] = processor;
        }

        public void UnregisterVehicleClientProccesor(ushort id)
        {
            clientProcessors.Remove(id);
        }

        /// <summary>
        /// Client side: takes a vehicle of the given kind from the pool under the server's id.
        /// </summary>
        public VehicleSpawnStateProccesor VehicleSpawn(VehicleList type, int materialIndex, ushort id, ushort dummyDriverIndex, ushort driverId)
        {
            // The first prefab with a matching name is used; with none, nothing is taken from the
            // pool and null is returned.
            var prefab = VehiclePrefabs.FirstOrDefault(p => p.VehicleSpecificPrefab.Name == type);
            if (!prefab)
                return null;

            var vehicle = PoolManager.Instance.GetFromPool(prefab);
            // Registered before MakeVehicleIsActual, which looks up this vehicle's id for a
            // transforming driver.
            RegisterVehicle(vehicle, id);
            MakeVehicleIsActual(vehicle, dummyDriverIndex, driverId, materialIndex);
            return vehicle.GetComponent<VehicleSpawnStateProccesor>();
        }

        /// <summary>
        /// dummyDriverIndex is the seated NPC's index plus one (0 = none) and driverId 0 means no
        /// driver.
        /// </summary>
        public void MakeVehicleIsActual(DrivableVehicle vehicle, ushort dummyDriverIndex, ushort driverId, int materialIndex)
        {
            vehicle.BodyMaterialIndex = materialIndex;
            // ushort minus int yields an int: index 0 gives -1 and 3 gives 2.
            if (vehicle.DummyDriver)
                vehicle.DummyDriver.DummyDriverIndex = dummyDriverIndex - 1;

            var driver = NetworkShootManager.Instance ? NetworkShootManager.Instance.GetEntityById(driverId) : null;
            // driverId 0 clears the driver; the id of an entity not known here leaves the current
            // driver as it is.
            if (driverId == 0 || driver)
                vehicle.CurrentDriver = driver;

            // A player seated by the server has turned into this vehicle: its own client learns it here and binds the
            // vehicle it predicts (the other clients also learn it from the avatar's state).
            var player = driver as Player;
            if (player && player.TransformerController)
            {
                player.TransformerController.ClientTransformation(TransformerStatus.Vehicle, null, GetVehicleId(vehicle));
                // GetInVehicle is cleared on the player's RemoteControllerCharacter, which must
                // exist.
                player.GetComponent<RemoteControllerCharacter>().GetInVehicle = false;
            }
        }
    }
}
