/*
 * Sets the network send priority for smart NPCs from the input their RemoteControllerNPC last
 * received: before any input there is zero priority and no sending, and afterwards the priority is
 * 1.
 */
using System;
using TelraRio.Enemy;
using UnityEngine;

public class SmartNPCPriorityController : NPriorityController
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
        {
            return 0.0f;
        }
        return 1.0f;
    }

    protected override bool IsAvaibleToSend(ClientId client)
    {
        if (remoteControllerNpc.LastInput == null)
        {
            return false;
        }

        // Sending also needs the last input's controller type to be Smart and the base check to
        // pass.
        return remoteControllerNpc.LastInput.ControllerType.Equals(
            TelraRio.Enemy.BaseNPC.NPCControllerType.Smart) && base.IsAvaibleToSend(client);
    }
}
