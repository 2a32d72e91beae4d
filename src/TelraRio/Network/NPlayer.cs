/*
 * Holds the per-player references one player's network code uses in one place: the id, the avatar
 * object and its Player, the spawn priority controller, the ragdoll, vehicle, inventory and
 * ability state processors, the initializer, the server's ClientId, and two item ids. Everything
 * is a public field, with no logic of its own.
 */
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.Network;
using TelraRio.Network.NState;
using UnityEngine;

namespace TelraRio.Network
{
    public class NPlayer
    {
        public ushort Id;
        public GameObject AvatarGameObject;
        public Player Player;
        public SpawnAvatarPriorityController SpawnAvatarPriorityController;
        public AvatarRagdollStateProcessor RagdollStateProcessor;
        public AvatarVehicleStateProcerssor AvatarVehicleStateProcerssor;
        public InventoryStateProcessor InventoryStateProcessor;
        public AbilityStateProcessor AbilityStateProcessor;
        public PlayerInitializer Initializer;
        public ClientId ServerOnlyClient;
        /// <summary>
        /// On a client, the owner's Client (its ConnectionId) as the server's spawn names it.
        /// </summary>
        public ushort ConnectionId;

        public int CharacterItemId;
        public int SkinItemId;
    }
}
