/*
 * Relays melee hits between peers. SendMeleeHit turns a local hit entity into its network id and
 * sends it to the server, or from the server to every client. Received hits are mapped back to a
 * player and played through its animation controller, and the server forwards them to everyone
 * except the sender. Handlers are subscribed once networking becomes active and again for each
 * connecting client.
 */
namespace TelraRio.Network
{
    using Character.CharacterController;
    using Shooting;
    using UnityEngine;
    using Weapon;

    public class MeleeSystemManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so Instance is null until this component has awoken.
        /// </summary>
        private static MeleeSystemManager instance;

        public static MeleeSystemManager Instance { get { return instance; } }

        public void SendMeleeHit(
            HitEntity owner, 
            MeleeAttackState meleeAttackState, 
            MeleeWeapon.MeleeWeaponType weaponType)
        {
            // Hits from entities not registered with NetworkShootManager are not sent.
            if (!NetworkShootManager.Instance.WorldHitEntities.ContainsKey(owner))
            {
                return;
            }

            var hitState = new MeleeHitState()
            {
                OwnerId = NetworkShootManager.Instance.WorldHitEntities[owner].Id,
                MeleeAttackState = meleeAttackState,
                MeleeWeaponType = weaponType,
            };

            if (ClientManager.IsServer)
            {
                // Sent on the unreliable channel, so a lost hit message is not resent.
                ClientManager.Instance.SendMessageToAllClients(hitState, Channel.Unreliable);
            }
            else
            {
                ClientManager.Instance.SendMessageToServer(hitState, Channel.Unreliable);
            }
        }

        private void Awake()
        {
            instance = this;
            // Subscribes right away if networking is already up, otherwise when the network active
            // event fires.
            if (ClientManager.IsNetworkActiv)
            {
                this.OnNetworkActive();
            }
            else
            {
                ClientManager.Instance.OnNetworkActiveEvent += this.OnNetworkActive;
            }

            // Each connecting client gets its own subscription.
            ClientManager.Instance.OnClientConnectEvent += this.OnClientConnect;
        }

        private void OnNetworkActive()
        {
            ClientManager.Instance.SubscribeToMessageActionFromAllClients(
                this.ReceiveMeleeHitEvent, 
                typeof(MeleeHitState),
                true);
        }

        private void OnClientConnect(ClientId client)
        {
            ClientManager.Instance.SubscribeToMessageAction(
                client,
                this.ReceiveMeleeHitEvent,
                typeof(MeleeHitState),
                true);
        }

        private void ReceiveMeleeHitEvent(IEncodable message, ClientId client, bool fromServer)
        {
            var hitState = message as MeleeHitState;
            if (hitState == null) { return; }

            // Unknown owner ids and owners that are not players are ignored.
            if (!NetworkShootManager.Instance.IdToEntity.ContainsKey(hitState.OwnerId)) { return; }

            var owner = NetworkShootManager.Instance.IdToEntity[hitState.OwnerId] as Player;
            if (owner == null) { return; }

            owner.animController.ProceedMeleeHit(hitState.MeleeAttackState, hitState.MeleeWeaponType);

            // The server echoes the hit to all other clients; the sender is excluded.
            if (ClientManager.IsServer)
            {
                ClientManager.Instance.SendMessageToAllClientsWithException(
                    hitState,
                    client,
                    Channel.Unreliable);
            }
        }
    }
}
