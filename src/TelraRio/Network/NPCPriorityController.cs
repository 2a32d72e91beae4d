/*
 * Lets NPC state be sent only after input has arrived, and only for Simple or Pedestrian
 * controller types, subject also to the base check. Priority is a flat 1 once input exists and 0
 * before. Awake runs the base setup first and then caches the remote controller.
 */
using TelraRio.Enemy;

using UnityEngine;

namespace TelraRio.Network
{
    public class NPCPriorityController : NPriorityController
    {
        private RemoteControllerNPC remoteControllerNpc;

        protected override void Awake()
        {
            base.Awake();

            remoteControllerNpc = GetComponent<RemoteControllerNPC>();

        }

        protected override float GetPriorityForPlayer(ClientId client)
        {
            if (remoteControllerNpc.LastInput == null)
                return 0;

            return 1;
        }

        protected override bool IsAvaibleToSend(ClientId client)
        {
            if (remoteControllerNpc.LastInput == null)
                return false;

            return
                (remoteControllerNpc.LastInput.ControllerType.Equals(BaseNPC.NPCControllerType.Simple)
                ||
                remoteControllerNpc.LastInput.ControllerType.Equals(BaseNPC.NPCControllerType.Pedestrian))
                && base.IsAvaibleToSend(client);
        }
    }
}
