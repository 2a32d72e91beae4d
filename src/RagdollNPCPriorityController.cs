/*
 * Gives NPCs full priority but makes them sendable only while their last remote input is ragdoll
 * control.
 */
using TelraRio;
using TelraRio.Character;
using TelraRio.Enemy;
using TelraRio.Network;
using UnityEngine;

public class RagdollNPCPriorityController : NPriorityController
{
    private RemoteControllerNPC remoteControllerNpc;
    private HumanoidStatusNPC humanoidNpc;

    protected override void Awake()
    {
        base.Awake();
        remoteControllerNpc = GetComponent<RemoteControllerNPC>();
        humanoidNpc = GetComponent<HumanoidStatusNPC>();
    }

    protected override float GetPriorityForPlayer(ClientId client)
    {
        return 1;
    }

    protected override bool IsAvaibleToSend(ClientId client)
    {
        // No input yet means not sendable.
        if (remoteControllerNpc.LastInput == null)
        {
            return false;
        }

        // Ragdoll control is required in addition to the base avatar, sector and priority checks.
        return remoteControllerNpc.LastInput.ControllerType.Equals(BaseNPC.NPCControllerType.Ragdoll) &&
               base.IsAvaibleToSend(client);
    }
}
