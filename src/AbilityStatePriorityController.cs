/*
 * Scores how urgently this object's ability state should go to each client and gates sending on
 * it. The score depends only on the distance to that client's player on the server. Sending is
 * allowed only while the ability is in use or the last remote input asked for one.
 */
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.Network;
using UnityEngine;

public class AbilityStatePriorityController : NPriorityController
{
    private AbilityController abilityController;
    private RemoteControllerCharacter remoteControllerCharacter;

    protected override void Awake()
    {
        abilityController = GetComponent<AbilityController>();
        remoteControllerCharacter = GetComponent<RemoteControllerCharacter>();

        base.Awake();
    }

    protected override float GetPriorityForPlayer(ClientId client)
    {
        NPlayer networkPlayer;
        if (!AvatarManager.Instance.ServerOnlyAvatarList.TryGetValue(client, out networkPlayer))
            return 0;

        Player player = networkPlayer.Player;

        float distance = Vector3.Distance(this.transform.position, player.transform.position);

        // The inner max with e keeps the log at least 1. The score therefore stays at 1 until
        // distance/3 passes e^5 (about 445), then decays as 5/ln(distance/3). For example,
        // distance 900 gives ln 300 ≈ 5.70, about 0.88.
        float distancePriority = Mathf.Max(MinPriority, Mathf.Min(1f, 5f / Mathf.Log(Mathf.Max(Mathf.Exp(1), distance / 3f))));

        return distancePriority;
    }

    protected override bool IsAvaibleToSend(ClientId client)
    {
        return GetPriorityForPlayer(client) > 0
            && (
                abilityController.IsUsig()
                ||
                (remoteControllerCharacter.LastInput != null && remoteControllerCharacter.LastInput.DoAbility)
                );

    }
}
