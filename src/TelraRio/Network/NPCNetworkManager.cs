/*
 * Tracks networked NPCs. Registration ties each HumanoidNPC to a network id and to its state
 * processor components in a NetworkNPC record, and lookups by id go through idToNPC into
 * networkNpcs. NPCSpawn takes an NPC by name from the pool, registers it under the given id and
 * hooks the pool return so the mappings are undone when it goes back. On the server, spawn
 * confirmations from clients are passed to the NPC's spawn priority controller.
 */
namespace TelraRio.Network
{
    using System.Collections.Generic;
    using Enemy;

    using static Enemy.BaseNPC;

    using UnityEngine;
    using GlobalComponent;

    public class NPCNetworkManager : MonoBehaviour
    {
        [Separator("Links")]
        public HumanoidNPC[] NPCs;

        private static NPCNetworkManager instance;

        /// <summary>
        /// networkNpcs and idToNPC mirror each other: registration adds to both, and unregistering
        /// removes from both.
        /// </summary>
        private readonly Dictionary<HumanoidNPC, NetworkNPC> networkNpcs = new Dictionary<HumanoidNPC, NetworkNPC>();

        private readonly Dictionary<ushort, HumanoidNPC> idToNPC = new Dictionary<ushort, HumanoidNPC>();

        private readonly Dictionary<NPCList, HumanoidNPC> nameToNPC = new Dictionary<NPCList, HumanoidNPC>();

        /// <summary>
        /// NPCs spawned through NPCSpawn that have not yet gone back to the pool.
        /// </summary>
        private readonly List<HumanoidNPC> usedNPCs = new List<HumanoidNPC>();

        public static NPCNetworkManager Instance
        {
            get
            {
                // Falls back to a scene search when used before Awake has set the instance.
                if (!instance) { instance = FindObjectOfType<NPCNetworkManager>(); }
                return instance;
            }
        }

        public NPCControllerType GetServerNpcControllerType(HumanoidNPC npc)
        {
            // Unregistered NPCs report Simple, the same default that registration assigns.
            return !this.networkNpcs.ContainsKey(npc) ? NPCControllerType.Simple : this.networkNpcs[npc].ServerNPCType;
        }

        public void SetServerNpcControllerType(HumanoidNPC npc, NPCControllerType type)
        {
            if (!this.networkNpcs.ContainsKey(npc))
            {
                return;
            }

            this.networkNpcs[npc].ServerNPCType = type;
        }

        public ushort GetNpcId(HumanoidNPC npc)
        {
            // Throws for an unregistered NPC; check NpcIsRegistered first.
            return this.networkNpcs[npc].Id;
        }

        public bool NpcIsRegistered(HumanoidNPC npc)
        {
            return this.networkNpcs.ContainsKey(npc);
        }

        public bool CheckNPCExistById(ushort id)
        {
            return this.idToNPC.ContainsKey(id);
        }

        public bool CheckNPCUsage(HumanoidNPC npc)
        {
            return this.usedNPCs.Contains(npc);
        }

        public bool CheckNPCUsage(ushort id)
        {
            return this.CheckNPCExistById(id) && this.usedNPCs.Contains(this.idToNPC[id]);
        }

        public NPCStateProcessor GetNPCStateProcessorById(ushort id)
        {
            return !this.idToNPC.ContainsKey(id) ? null : this.networkNpcs[this.idToNPC[id]].StateProcessorNPC;
        }

        public NPCSpawnStateProccesor GetNPCSpawnStateProcessorById(ushort id)
        {
            return !this.idToNPC.ContainsKey(id) ? null : this.networkNpcs[this.idToNPC[id]].SpawnStateProccesorNpc;
        }

        public SmartNpcStateProcessor GetSmartNpcStateProcessor(ushort id)
        {
            return !this.idToNPC.ContainsKey(id) ? null : this.networkNpcs[this.idToNPC[id]].StateProcessorSmartNpc;
        }

        public NPCRagdollStateProcesor GetNpcRagdollStateProcesor(ushort id)
        {
            return !this.idToNPC.ContainsKey(id) ? null : this.networkNpcs[this.idToNPC[id]].RagdollStateProcesor;
        }

        public void NPCRegistration(HumanoidNPC npc)
        {
            // Passing -1 asks IdManager for a fresh id.
            this.NPCRegistration(npc, -1);
        }

        public void NPCRegistration(HumanoidNPC npc, int id)
        {
            // Registering the same NPC twice is ignored.
            if (this.networkNpcs.ContainsKey(npc)) return;

            var stateProcessorComponent = npc.GetComponent<NPCStateProcessor>();
            var smartNpcStateProcessor = npc.GetComponent<SmartNpcStateProcessor>();
            var spawnStateProccesor = npc.GetComponent<NPCSpawnStateProccesor>();
            var priorityController = npc.GetComponent<NPCSpawnPriorityController>();
            var ragdollStateProcesor = npc.GetComponent<NPCRagdollStateProcesor>();

            // NPCStateProcessor and NPCSpawnStateProccesor are required; the other components may
            // be missing and are then stored as null.
            if (!stateProcessorComponent || !spawnStateProccesor)
            {
                return;
            }

            if (id == -1)
            {
                id = IdManager.GetId();
            }

            var networkNpc = new NetworkNPC()
            {
                Id = (ushort) id,
                SpawnPriorityControllerNPC = priorityController,
                SpawnStateProccesorNpc = spawnStateProccesor,
                StateProcessorNPC = stateProcessorComponent,
                StateProcessorSmartNpc = smartNpcStateProcessor,
                RagdollStateProcesor = ragdollStateProcesor,
                ServerNPCType = NPCControllerType.Simple
            };

            this.networkNpcs.Add(npc, networkNpc);
            // Callers must pass an id not already in use; NPCSpawn unregisters any current holder
            // first.
            this.idToNPC.Add((ushort)id, npc);
        }

        public void UnregisterNPC(ushort id)
        {
            if (!this.idToNPC.ContainsKey(id)) return;

            // The NPC is returned to the pool and then dropped from both maps.
            var npc = this.idToNPC[id];
            PoolManager.Instance.ReturnToPool(npc);
            this.networkNpcs.Remove(npc);
            this.idToNPC.Remove(id);
        }

        public HumanoidNPC NPCSpawn(NPCList npcName, ushort id)
        {
            // Any NPC already holding this id is pooled and unregistered, so the id can be reused.
            if (this.idToNPC.ContainsKey(id))
            {
                this.UnregisterNPC(id);
            }

            // Looks up the template by name; an unknown name throws.
            var npc = this.nameToNPC[npcName];
            npc = PoolManager.Instance.GetFromPool(npc);
            npc.StatusNpc.DisableEnableComponets(true);
            // If the pooled instance is still registered, its existing record and id are kept.
            this.NPCRegistration(npc, id);

            this.usedNPCs.Add(npc);
            PoolManager.Instance.AddBeforeReturnEvent(npc, (poolingObject) =>
                                                           {
                                                               this.usedNPCs.Remove(npc);
                                                               // A pooled NPC gives up its id, so a later state respawns it.
                                                               if (this.idToNPC.ContainsKey(id) && this.idToNPC[id] == npc)
                                                               {
                                                                   this.idToNPC.Remove(id);
                                                               }
                                                               // Removing the record lets the same pooled instance
                                                               // register again under a new id on its next spawn.
                                                               this.networkNpcs.Remove(npc);
                                                           });

            return npc;
        }

        private void PreparationNPCList()
        {
            foreach (var npc in this.NPCs)
            {
                this.nameToNPC.Add(npc.NPCName, npc);
            }
        }

        private void Awake()
        {
            instance = this;
            this.PreparationNPCList();
        }

        private void OnNetworkActive()
        {
            if (ClientManager.IsServer)
            {
                // Only the server listens for spawn confirmations.
                ConfirmManager.Instance.SubscribeToConfirmMessage(
                    DataEncoder.Instance.GetEncoderIdByType(typeof(NPCSpawnState)), 
                    this.RecieveSpawnConfirmState);
            }
        }

        private void Start()
        {
            if (ClientManager.IsNetworkActiv)
            {
                this.OnNetworkActive();
                return;
            }

            ClientManager.Instance.OnNetworkActiveEvent += this.OnNetworkActive;
        }

        private void RecieveSpawnConfirmState(ClientId client, ConfirmMessage confirmMessage)
        {
            // Confirmations for ids that are no longer registered are dropped.
            if (!this.CheckNPCExistById(confirmMessage.ObjectId))
            {
                return;
            }

            var npc = this.networkNpcs[this.idToNPC[confirmMessage.ObjectId]];
            npc.SpawnPriorityControllerNPC.OnConfirmRecievedAction(client);
        }

        /// <summary>
        /// Per-NPC record holding its network id, its controller type on the server, and the state
        /// processors found on it.
        /// </summary>
        public class NetworkNPC
        {
            public ushort Id;

            public NPCControllerType ServerNPCType;

            public NPCStateProcessor StateProcessorNPC;
            public NPCSpawnStateProccesor SpawnStateProccesorNpc;
            public NPCSpawnPriorityController SpawnPriorityControllerNPC;
            public SmartNpcStateProcessor StateProcessorSmartNpc;
            public NPCRagdollStateProcesor RagdollStateProcesor;
        }
    }
}
