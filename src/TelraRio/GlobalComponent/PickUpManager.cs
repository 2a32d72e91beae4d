/*
 * Coordinates pickup collection between players and the server. TakePickup finds the spawner that
 * holds the pickup, returns the pickup to the pool and, on the server, credits a pickup reward. On
 * a networked client it then reports the spawner's static id and the picker's network id reliably.
 * Once networking is active, the server subscribes to those reports for all clients and for each
 * one that connects later. It replays each report through TakePickup after checking that the
 * spawner's pickup is still active.
 */
using Network.RoundReward;
using TelraRio.Character.CharacterController;
using TelraRio.Network;
using TelraRio.PickUps;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    public class PickUpManager : MonoBehaviour
    {
        private static PickUpManager instance;

        public static PickUpManager Instance
        {
            get
            {
                // Falls back to a scene search when accessed before Awake has run.
                if (!instance)
                    instance = FindObjectOfType<PickUpManager>();
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            // Subscribes at once when already online; otherwise waits for the network-active
            // event.
            if (ClientManager.IsNetworkActiv)
            {
                OnNetworkActive();
            }
            else
            {
                ClientManager.Instance.OnNetworkActiveEvent += OnNetworkActive;
            }
        }

        /// <summary>
        /// The loaded spawner with this static id, or null.
        /// </summary>
        public PickupSpawner GetPickupSpawnerByID(ushort id)
        {
            // Scans every loaded spawner on each call and returns the first whose id matches.
            foreach (var spawner in FindObjectsOfType<PickupSpawner>())
            {
                if (spawner.StaticID == id)
                    return spawner;
            }
            return null;
        }

        /// <summary>
        /// The player took the pickup: it leaves the world, and a client tells the server; the server counts it to the
        /// picker's reward.
        /// </summary>
        public void TakePickup(Pickup pickup, Player picker)
        {
            PickupSpawner spawner = null;
            // There is no early exit, so if two spawners hold the same pickup the last one found
            // wins; a pickup with no spawner still leaves the world but is never reported.
            foreach (var candidate in FindObjectsOfType<PickupSpawner>())
            {
                if (candidate.InitedPickup == pickup)
                    spawner = candidate;
            }
            PoolManager.Instance.ReturnToPool(pickup);
            ClientId client;
            // The reward is given only on the server and only when the picker's entity id maps to
            // a client; any other picker earns nothing.
            if (ClientManager.IsServer && picker && AvatarManager.Instance.ServerOnlyClientByAvatarId.TryGetValue(picker.GetEntityId(), out client))
                RoundRewardManager.Instance.RaiseEvent(client, RewardEvent.PickUp);
            // The server and offline play stop here; only a networked client sends a report.
            if (!spawner || !ClientManager.IsNetworkActiv || ClientManager.IsServer)
                return;

            NPlayer avatar;
            // PickerID is 0 when the picker has no NPlayer entry.
            ClientManager.Instance.SendMessageToServer(new PickupTakedState
            {
                TakedPickupID = spawner.StaticID,
                PickerID = AvatarManager.Instance.NPlayers.TryGetValue(picker, out avatar) ? avatar.Id : (ushort)0
            }, Channel.Reliable);
        }

        #region Network

        private void OnNetworkActive()
        {
            // Only the server listens for pickup reports.
            if (!ClientManager.IsServer)
                return;

            ClientManager.Instance.SubscribeToMessageActionFromAllClients(RecievePickupTakedState, typeof(PickupTakedState));
            // Subscriptions cover clients already present and each client that connects
            // afterwards.
            ClientManager.Instance.OnClientConnectEvent += OnClientConnect;
        }

        private void OnClientConnect(ClientId client)
        {
            ClientManager.Instance.SubscribeToMessageAction(client, RecievePickupTakedState, typeof(PickupTakedState));
        }

        private void RecievePickupTakedState(IEncodable state, ClientId client, bool fromServer)
        {
            var takedState = state as PickupTakedState;
            var spawner = takedState == null ? null : GetPickupSpawnerByID(takedState.TakedPickupID);
            Player picker;
            // An inactive pickup has already been taken, so a duplicate or late report is ignored;
            // an unknown picker id passes null, which means no reward is given.
            if (spawner && spawner.InitedPickup && spawner.InitedPickup.gameObject.activeInHierarchy)
                TakePickup(spawner.InitedPickup, AvatarManager.Instance.IdToPlayer.TryGetValue(takedState.PickerID, out picker) ? picker : null);
        }

        #endregion
    }
}
