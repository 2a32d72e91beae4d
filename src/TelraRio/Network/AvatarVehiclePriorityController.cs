/*
 * Reports priority 1 for every client, but IsAvaibleToSend always returns false. Awake only caches
 * the remote controller component before the base setup.
 */
using TelraRio.Character;

using UnityEngine;

namespace TelraRio.Network
{
    public class AvatarVehiclePriorityController : NPriorityController
    {
        private RemoteControllerCharacter remoteControllerCharacter;

        private new void Awake()
        {
            remoteControllerCharacter = GetComponent<RemoteControllerCharacter>();

            base.Awake();
        }

        protected override float GetPriorityForPlayer(ClientId client)
        {
            return 1;
        }

        protected override bool IsAvaibleToSend(ClientId client)
        {
            return false;
        }
    }
}
