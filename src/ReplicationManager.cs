/*
 * Client-side router for replicated state from the server. Init binds each message type to one
 * handler, which casts the message, finds the target entity's state processor by Id and applies
 * the state. Setup waits for the network, and on a server the GameObject is switched off instead.
 * Spawn messages for avatars, vehicles and NPCs are stored by Id in spawnMessagesCache. When a
 * state arrives for an entity with no processor, the cached spawn can be replayed and, for
 * vehicles and NPCs, the state retried once. Most handlers drop states whose entity cannot be
 * found.
 */
using UnityEngine;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using System.Collections.Generic;
using System;
using System.Collections;
using System.Linq;
using TelraRio.Vehicle;
using TelraRio.Network.NState;
using TelraRio.Network;
using TelraRio.Network.Shooting;
using Network;
using Assets.Network;
using ClientManager = TelraRio.Network.ClientManager;

public class ReplicationManager : MonoBehaviour
{
    /// <summary>
    /// Only switches on the logging in GetSpawnMessageFromCache.
    /// </summary>
    public bool DebugMessages;

    /// <summary>
    /// Null until the first location load, and RecievePdoState drops every PdoState while it is
    /// null.
    /// </summary>
    private Dictionary<ushort, PdoStateProcessor> pdoDictionary;
    /// <summary>
    /// Shared with AvatarManager from Init. The inner bool key picks the processor: false for
    /// AvatarState, true for CallbackCharacterState.
    /// </summary>
    private Dictionary<ushort, Dictionary<bool, BaseNStateProcessor>> avatarDictionary;

    /// <summary>
    /// Holds one entry per Id whatever the spawn type, so a later spawn message with the same Id
    /// replaces the earlier one, even if it is for another kind of entity.
    /// </summary>
    private readonly Dictionary<ushort, SpawnMessage> spawnMessagesCache = new Dictionary<ushort, SpawnMessage>();

    /// <summary>
    /// Location load is subscribed in either case. Init runs now if the network is already up, or
    /// later from OnNetworkActiveEvent, so it is not skipped when this object wakes first.
    /// </summary>
    void Awake()
    {
        NetworkSceneManager.Instance.OnLocationLoad += OnLocationLoad;
        if (ClientManager.IsNetworkActiv)
        {
            OnNetworkActive();
        }
        else
        {
            ClientManager.Instance.OnNetworkActiveEvent += OnNetworkActive;
        }
    }

    void OnLocationLoad()
    {
        // Replaces the whole map on every location load, so processors from a previous location
        // are no longer reachable from here.
        pdoDictionary = StashManager.Instance.GetPdoStateProcessors();
    }

    /// <summary>
    /// Registers one handler per message type with ClientManager. avatarDictionary is first
    /// assigned here, just before the avatar handlers can start receiving.
    /// </summary>
    void Init()
    {
        //pdo
        ClientManager.Instance.SubscribeToMessageActionFromServer(RecievePdoState, typeof(PdoState));

        //Avatar
        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveAvatarState, typeof(AvatarState));
        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveCharacterState, typeof(CallbackCharacterState));
        avatarDictionary = AvatarManager.Instance.StateProcesorList;

        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveVehicleSpawnState, typeof(VehicleSpawnState));
        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveVehicleState, typeof (VehicleState));

        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveNPCState, typeof(NPCState));
        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveNPCSpawnState, typeof(NPCSpawnState));

        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveSmartNPCState, typeof(SmartNPCState));
        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveRagollNPCState, typeof (RagdollNpcState));

        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveSpawnAvatarState, typeof(SpawnAvatarState));
        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveRagdollAvatarState, typeof (AvatarRagdollState));
        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveAvatarVehicleState, typeof(AvatarVehicleState));

        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveProjectileState, typeof(ProjectileState));

        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveInventoryState, typeof(InventoryState));

        ClientManager.Instance.SubscribeToMessageActionFromServer(RecievePickupSpawnerState, typeof(PickupSpawnerState));

        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveAbilityState, typeof(AbilityState));

        ClientManager.Instance.SubscribeToMessageActionFromServer(RecieveTurretState, typeof(TurretSate));
    }

    void OnNetworkActive()
    {
        // A server replicates nothing here: the object is disabled and Init never subscribes the
        // handlers.
        if (ClientManager.IsServer)
        {
            gameObject.SetActive(false);
            return;
        }
        Init();
    }

    /// <summary>
    /// Path: the avatar Id leads to a Player through IdToPlayer, then to its NPlayer and that
    /// player's ability processor. The state is discarded when the manager is absent, the Id is
    /// unknown, or the current ability sub-processor is not a TurretStateProcessor.
    /// </summary>
    public void RecieveTurretState(IEncodable state, ClientId client, bool fromServer)
    {
        var turretState = state as TurretSate;
        if (turretState == null)
        {
            return;
        }
        if (null == AvatarManager.Instance)
        {
            return;
        }
        if (!AvatarManager.Instance.IdToPlayer.ContainsKey(turretState.Id))
        {
            return;
        }

        var abilityProc = AvatarManager.Instance.NPlayers[AvatarManager.Instance.IdToPlayer[turretState.Id]].AbilityStateProcessor;

        if (abilityProc.SubProcessor != null && (abilityProc.SubProcessor as TurretStateProcessor))
        {
            var proc = abilityProc.SubProcessor as TurretStateProcessor;
            proc.ApplyEntity(turretState);
        }
       
    }

    /// <summary>
    /// Same lookup as the turret path, but the ability state goes straight to the player's
    /// AbilityStateProcessor.
    /// </summary>
    public void RecieveAbilityState(IEncodable state, ClientId client, bool fromServer)
    {
        var abilityState = state as AbilityState;
        if (abilityState == null)
        {
            return;
        }
        if (null == AvatarManager.Instance)
        {
            return;
        }
        if (!AvatarManager.Instance.IdToPlayer.ContainsKey(abilityState.Id))
        {
            return;
        }


        AvatarManager.Instance.NPlayers[AvatarManager.Instance.IdToPlayer[abilityState.Id]].AbilityStateProcessor.ApplyEntity(abilityState);
    }

    /// <summary>
    /// Applies inventory state to the player's InventoryStateProcessor; unknown ids are dropped
    /// without error.
    /// </summary>
    public void RecieveInventoryState(IEncodable state, ClientId client, bool fromServer)
    {
        var inventoryState = state as InventoryState;
        if (inventoryState == null)
        {
            return;
        }
        if (null == AvatarManager.Instance)
        {
            return;
        }
        if (!AvatarManager.Instance.IdToPlayer.ContainsKey(inventoryState.Id))
        {
            return;
        }
        AvatarManager.Instance.NPlayers[AvatarManager.Instance.IdToPlayer[inventoryState.Id]].InventoryStateProcessor.ApplyEntity(inventoryState);
    }

    /// <summary>
    /// Unlike the other handlers, an Id missing from pdoDictionary raises an exception instead of
    /// being dropped. Every PdoState received after a location load must therefore name an object
    /// that StashManager returned.
    /// </summary>
    public void RecievePdoState(IEncodable state, ClientId client, bool fromServer)
    {
        if (pdoDictionary == null)
        {
            return;
        }
        var pdoState = state as PdoState;
        if (pdoState == null)
        {
            return;
        }

        if (!pdoDictionary.ContainsKey(pdoState.Id))
        {
            throw  new Exception(string.Format("Unknown pdo id = {0}", pdoState.Id));
        }
        var proc = pdoDictionary[pdoState.Id];

        // States for objects outside the active sector are ignored, checked against the
        // processor's current position.
        if (!SectorManager.Instance.IsInActiveSector(proc.transform.position))
        {
            return;
        }

        if (proc.pdoObject.AlreadyDynamic)
        {
             proc.ApplyEntity(pdoState);
        }
        else
        {
            // An object that is not yet dynamic is switched to dynamic first, with both vector
            // arguments zero, so the state is always applied to a dynamic object.
            proc.pdoObject.ReplaceOnDynamic(Vector3.zero, Vector3.zero);
            proc.ApplyEntity(pdoState);
        }
    }

    /// <summary>
    /// An AvatarState for an avatar with no processor yet is not applied. Instead, the cached spawn
    /// for that Id, if any, is replayed as a server message from the local client, and this state
    /// is lost even if the replay succeeds. If the cached entry is a vehicle or NPC spawn with the
    /// same Id, the cast in RecieveSpawnAvatarState fails and nothing happens.
    /// </summary>
    public void RecieveAvatarState(IEncodable state, ClientId client, bool fromServer)
    {
        var avatarState = state as AvatarState;
        if (avatarState == null)
        {
            return;
        }

        if (!avatarDictionary.ContainsKey(avatarState.Id))
        {
            if (spawnMessagesCache.ContainsKey(avatarState.Id))
            {
                RecieveSpawnAvatarState(spawnMessagesCache[avatarState.Id], ClientManager.Instance.LocalClient, true);
            }
            return;
        }
        var avatarProcessor = avatarDictionary[avatarState.Id][false];
        avatarProcessor.BaseApplyEntity(avatarState);
    }

    public void RecieveCharacterState(IEncodable state, ClientId client, bool fromServer)
    {
        var avatarState = state as CallbackCharacterState;
        if (avatarState == null)
        {
            return;
        }
        // Packet loss statistics are updated before the Id check, so states for unknown avatars
        // still count toward them.
        client.UnityClient.ProceedPacketLossStatistic(avatarState);

        // There is no spawn replay here, unlike RecieveAvatarState; the state is just dropped.
        if (!avatarDictionary.ContainsKey(avatarState.Id))
        {
            return;
        }
        var avatarProcessor = avatarDictionary[avatarState.Id][true];
        avatarProcessor.BaseApplyEntity(avatarState);
    }


    /// <summary>
    /// Only server messages are handled. A new Id spawns the vehicle and feeds it the spawn state.
    /// An Id already in use refreshes the driver and material on the existing vehicle. The cache
    /// and confirmation follow only on success.
    /// </summary>
    public void RecieveVehicleSpawnState(IEncodable state, ClientId client, bool fromServer)
    {
        var spawnState = state as VehicleSpawnState;

        if (spawnState == null)
        {
            return;
        }

        if (fromServer)
        {
            var isSpawnOrUpdated = false;
            if (!VehiclesManager.Instance.CheckVehicleUsage(spawnState.Id))
            {
                var procesor = VehiclesManager.Instance.VehicleSpawn(spawnState.VehicleType,
                    spawnState.VehicleMaterialIndex,
                    spawnState.Id,
                    spawnState.DummyDriverIndex,
                    spawnState.DriverId);


                // True only when VehicleSpawn returned a live processor; a failed spawn leaves the
                // message uncached and unconfirmed.
                isSpawnOrUpdated = procesor;

                if (procesor)
                {
                    procesor.BaseApplyEntity(spawnState);
                }
            }
            else
            {
                var vehicle = VehiclesManager.Instance.GetVehicleById(spawnState.Id);
                if (vehicle != null)
                {
                    VehiclesManager.Instance.MakeVehicleIsActual(vehicle, spawnState.DummyDriverIndex, spawnState.DriverId, spawnState.VehicleMaterialIndex);
                }
                // Counted as updated even when GetVehicleById finds nothing, so the message is
                // still cached and confirmed.
                isSpawnOrUpdated = true;
            }
            // mark spawn message only as successfully
            // get some spamm state (vehicle locate or so) and message that vehicle has spawned will lost 
            // or if spawn message not spawned => will spawn vehicle at first corrpected state from server
            if (isSpawnOrUpdated)
            {
                CacheSpawnMessage(spawnState);
                ConfirmManager.Instance.SendConfirmMessageToServer(TelraRio.Network.DataEncoder.Instance.GetEncoderIdByType(typeof(VehicleSpawnState)), spawnState.Id);
            }

        }
    }

    /// <summary>
    /// Only server states are applied, directly to the processor found by vehicle Id.
    /// </summary>
    public void RecieveVehicleState(IEncodable state, ClientId client, bool fromServer)
    {
        var vehicleState = state as VehicleState;
        if (vehicleState == null)
        {
            return;
        }
        if (fromServer)
        {
            var processor = VehiclesManager.Instance.GetVehicleStateProcessorById(vehicleState.Id);

            if (processor != null)
            {
                processor.ApplyEntity(vehicleState);
            }
            else
            {
                // With no processor yet, the cached spawn is replayed and this state is applied
                // again only if the respawn yielded a processor.
                var cachedSpasnMessageState = GetSpawnMessageFromCache<VehicleSpawnState>(vehicleState.Id);
                if (cachedSpasnMessageState != null)
                {
                    //try spawn car once again.
                    RecieveVehicleSpawnState(cachedSpasnMessageState, client, true);
                    //try apply state
                    if (VehiclesManager.Instance.GetVehicleStateProcessorById(vehicleState.Id) != null)
                    {
                        // The processor now exists, so this nested call applies the state directly
                        // and the recursion stops at one level.
                        RecieveVehicleState(state, client, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same shape as the vehicle path: apply to the NPC processor, or replay the cached
    /// NPCSpawnState once and retry only if a processor appeared.
    /// </summary>
    public void RecieveNPCState(IEncodable state, ClientId client, bool fromServer)
    {
        var npcState = state as NPCState;
        if (npcState == null)
        {
            return;
        }

        if (!fromServer)
        {
            return;
        }

        var procesor = NPCNetworkManager.Instance.GetNPCStateProcessorById(npcState.Id);

        if (procesor != null)
        {
            procesor.ApplyEntity(npcState);
        }
        else
        {
            // If the respawn does not produce a processor, the state is dropped.
            var cachedSpawnMessageState = GetSpawnMessageFromCache<NPCSpawnState>(npcState.Id);

            if (cachedSpawnMessageState != null)
            {
                RecieveNPCSpawnState(cachedSpawnMessageState, client, true);
                if (NPCNetworkManager.Instance.GetNPCStateProcessorById(npcState.Id) != null)
                {
                    // The processor is now present, so this call applies the state without
                    // recursing further.
                    RecieveNPCState(state, client, true);
                }
            }
        }
    }

    /// <summary>
    /// Smart NPCs are respawned from the same NPCSpawnState cache as plain NPCs, then the state is
    /// retried against the smart NPC processor.
    /// </summary>
    public void RecieveSmartNPCState(IEncodable state, ClientId client, bool fromServer)
    {
        var npcState = state as SmartNPCState;
        if (npcState == null)
        {
            return;
        }

        if (!fromServer)
        {
            return;
        }

        var procesor = NPCNetworkManager.Instance.GetSmartNpcStateProcessor(npcState.Id);

        if (procesor != null)
        {
            procesor.ApplyEntity(npcState);
        }
        else
        {
            var cachedSpawnMessageState = GetSpawnMessageFromCache<NPCSpawnState>(npcState.Id);

            if (cachedSpawnMessageState != null)
            {
                RecieveNPCSpawnState(cachedSpawnMessageState, client, true);
                if (NPCNetworkManager.Instance.GetSmartNpcStateProcessor(npcState.Id) != null)
                {
                    RecieveSmartNPCState(state, client, true);
                }
            }
        }
    }

    /// <summary>
    /// The spawn is cached before the usage check. The confirmation goes out even when the Id is
    /// already in use and nothing is spawned, so a repeated spawn message only refreshes the cache
    /// and re-confirms.
    /// </summary>
    public void RecieveNPCSpawnState(IEncodable state, ClientId client, bool fromServer)
    {
        var spawnState = state as NPCSpawnState;
        if (spawnState == null)
        {
            return;
        }

        if (!fromServer)
        {
            return;
        }

        CacheSpawnMessage(spawnState);

        if (!NPCNetworkManager.Instance.CheckNPCUsage(spawnState.Id))
        {
            NPCNetworkManager.Instance.NPCSpawn(spawnState.NPCName, spawnState.Id);
        }
        ConfirmManager.Instance.SendConfirmMessageToServer(TelraRio.Network.DataEncoder.Instance.GetEncoderIdByType(typeof(NPCSpawnState)), spawnState.Id);
    }

    /// <summary>
    /// Ragdoll NPC states follow the same retry path, using the ragdoll processor as the success
    /// test.
    /// </summary>
    public void RecieveRagollNPCState(IEncodable state, ClientId client, bool fromServer)
    {
        var npcState = state as RagdollNpcState;

        if (npcState == null)
        {
            return;
        }
        if (!fromServer)
        {
            return;
        }

        var procesor = NPCNetworkManager.Instance.GetNpcRagdollStateProcesor(npcState.Id);
        if (procesor != null)
        {
            procesor.ApplyEntity(npcState);
        }
        else
        {
            var cachedSpawnMessageState = GetSpawnMessageFromCache<NPCSpawnState>(npcState.Id);

            if (cachedSpawnMessageState != null)
            {
                RecieveNPCSpawnState(cachedSpawnMessageState, client, true);
                if (NPCNetworkManager.Instance.GetNpcRagdollStateProcesor(npcState.Id) != null)
                {
                    RecieveRagollNPCState(state, client, true);
                }
            }

        }
    }

    /// <summary>
    /// Before the scene is loaded, the spawn is dropped without being cached or confirmed. After
    /// that, it is cached, handed to AvatarManager.SpawnAvatar with no in-use check here, and
    /// confirmed.
    /// </summary>
    public void RecieveSpawnAvatarState(IEncodable state, ClientId client, bool fromServer)
    {
        var spawnState = state as SpawnAvatarState;
        if (spawnState == null)
        {
            return;
        }

        if (!fromServer)
        {
            return;
        }

        if (!NetworkSceneManager.Instance.SceneIsLoaded())
        {
            return;
        }

        CacheSpawnMessage(spawnState);

        AvatarManager.Instance.SpawnAvatar(client, spawnState.IslocalAvatar, spawnState.Id, spawnState.ChracterItemId, spawnState.NickName, spawnState.SkinItemId, spawnState.ConnectionId);
        ConfirmManager.Instance.SendConfirmMessageToServer(TelraRio.Network.DataEncoder.Instance.GetEncoderIdByType(typeof(SpawnAvatarState)), spawnState.Id);
    }

    public void RecieveRagdollAvatarState(IEncodable state, ClientId client, bool fromServer)
    {
        var ragdollState = state as AvatarRagdollState;
        if (ragdollState == null)
        {
            return;
        }

        if (!fromServer)
        {
            return;
        }

        // A ragdoll state for an avatar not spawned yet or already removed is dropped.
        if (!AvatarManager.Instance.IdToPlayer.ContainsKey(ragdollState.Id))
        {
            return;
        }
        var avatar = AvatarManager.Instance.NPlayers[AvatarManager.Instance.IdToPlayer[ragdollState.Id]];

        var proc = avatar.RagdollStateProcessor;

        // An avatar without a ragdoll processor discards the state.
        if (!proc)
        {
            return;
        }
        proc.ApplyEntity(ragdollState);
    }

    /// <summary>
    /// Both lookups use TryGetValue, so an Id missing from either IdToPlayer or NPlayers drops the
    /// state.
    /// </summary>
    public void RecieveAvatarVehicleState(IEncodable state, ClientId client, bool fromServer)
    {
        var avatarVehicleState = state as AvatarVehicleState;

        if (avatarVehicleState == null)
        {
            return;
        }

        if (!fromServer)
        {
            return;
        }

        Player player;
        if (!AvatarManager.Instance.IdToPlayer.TryGetValue(avatarVehicleState.Id, out player))
        {
            return;
        }
        NPlayer nPlayer;
        if (!AvatarManager.Instance.NPlayers.TryGetValue(player, out nPlayer))
        {
            return;
        }
        var avatarVehProcessor = nPlayer.AvatarVehicleStateProcerssor;

        if (!avatarVehProcessor)
        {
            return;
        }

        avatarVehProcessor.ApplyEntity(avatarVehicleState);
    }

    /// <summary>
    /// Resolves the processor in three ways. It first tries the server Id. Failing that, it tries
    /// the client-side TempId of a projectile this client spawned itself, which is then re-keyed
    /// under the server Id. If neither matches, a new projectile is spawned from the state.
    /// </summary>
    public void RecieveProjectileState(IEncodable state, ClientId client, bool fromServer)
    {
        var projectileState = state as ProjectileState;
        if (projectileState == null)
        {
            return;
        }
        ProjectileStateProcessor processor = null;
        if (NetworkShootManager.Instance.ProjectilesProcessors.ContainsKey(projectileState.Id))
        {
            processor = NetworkShootManager.Instance.ProjectilesProcessors[projectileState.Id];
        }
        else if (projectileState.TempId != 0)
        {
            // A TempId of 0 skips this lookup. For example, a local shot kept under TempId 5 and
            // answered with Id 120 moves from ClientSpawnedProjectiles[5] to
            // ProjectilesProcessors[120].
            IDictionary<byte,ProjectileStateProcessor> clientProjectiles =  NetworkShootManager.Instance.ClientSpawnedProjectiles;

            if (clientProjectiles.ContainsKey(projectileState.TempId))
            {
                processor = clientProjectiles[projectileState.TempId].GetComponent<ProjectileStateProcessor>();
                if (processor != null)
                {
                    NetworkShootManager.Instance.ProjectilesProcessors.Add(projectileState.Id,processor);
                    processor.Id = projectileState.Id;
                }
                // The temp entry is removed even when the component is missing; processor then
                // stays null and a fresh projectile is spawned below.
                clientProjectiles.Remove(projectileState.TempId);
            }
        }

        if (processor != null)
        {
            processor.ApplyEntity(projectileState);
        }
        else
        {
            NetworkShootManager.Instance.SpawnAndRegisterProjectileByState(projectileState);
        }

    }

    /// <summary>
    /// Unknown spawner ids are dropped silently, and pickups have no spawn cache.
    /// </summary>
    public void RecievePickupSpawnerState(IEncodable state, ClientId client, bool fromServer)
    {
        var pickupSpawnerState = state as PickupSpawnerState;
        if(pickupSpawnerState == null)
        {
            return;
        }
        var pickupSpawner = PickUpManager.Instance.GetPickupSpawnerByID(pickupSpawnerState.Id);
        if(pickupSpawner)
        {
            pickupSpawner.StateProcessor.ApplyEntity(pickupSpawnerState);
        }
    }

    /// <summary>
    /// Inserts or overwrites by Id, so the cache holds the latest spawn message for each Id.
    /// </summary>
    private void CacheSpawnMessage(SpawnMessage message)
    {
        if (spawnMessagesCache.ContainsKey(message.Id))
        {
            spawnMessagesCache[message.Id] = message;
        }
        else
        {
            spawnMessagesCache.Add(message.Id, message);
        }
    }

    /// <summary>
    /// Returns the cached message for the Id only if it is a T. A missing entry, or one of another
    /// spawn type, yields null, which the callers treat as nothing to replay.
    /// </summary>
    private T GetSpawnMessageFromCache<T>(ushort messageId) where T : SpawnMessage
    {
        T result = null;

        if (DebugMessages)
        {
            Debug.LogFormat("Try to get spawn message from cache. Type: {0}, id: {1}.", typeof(T), messageId);
        }

        if (spawnMessagesCache.ContainsKey(messageId))
        {
            var message = spawnMessagesCache[messageId];
            if (message is T)
            {
                result = message as T;

                if (DebugMessages)
                {
                    Debug.LogFormat("Successfull access to {0} spawn message, typeof {1}", messageId, typeof(T));
                }
            }
            else
            {
                if (DebugMessages)
                {
                    Debug.LogFormat("Failed access to {0} spawn message, nedeed type {1}, founded type {2}.", messageId, typeof(T), message.GetType());
                }
            }
        }

        return result;
    }
}
