/*
 * Lets avatar ragdoll state go out at full priority, but only while the player has a current
 * ragdoll and the base controller also allows sending. Awake caches the remote controller before
 * the base setup.
 */
using TelraRio.Character;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Network
{
    public class AvatarRagdollPriorityController : NPriorityController
    {
        private RemoteControllerCharacter remoteController; 

        private new void Awake()
        {
            remoteController = GetComponent<RemoteControllerCharacter>();
            
            base.Awake();
        }

        protected override float GetPriorityForPlayer(ClientId client)
        {
            return 1;
        }

        protected override bool IsAvaibleToSend(ClientId client)
        {
            return remoteController.Player.GetCurrentRagdoll() && base.IsAvaibleToSend(client);
        }
    }
}
