/*
 * Scores how urgently an avatar's state should go to each client. It mixes how far the sent state
 * has drifted, the avatar's speed, recent shooting and the distance to that client's player. Awake
 * caches components and disables the component. SpecificInit runs the base network activation.
 */
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.Character.Utils;
using TelraRio.Network;
using TelraRio.Network.NState;
using UnityEngine;
using UnityEngine.Networking;
public class AvatarPriorityController : NPriorityController
{
    private RemoteControllerCharacter remoteController;
    private AvatarStateProcessor stateProcessor;
    private HitEntity hitEntity;

    private float lastAttack;

    protected override float GetPriorityForPlayer(ClientId client)
    {
        NPlayer networkPlayer;
        if (!AvatarManager.Instance.ServerOnlyAvatarList.TryGetValue(client, out networkPlayer))
            return 0;

        Player player = networkPlayer.Player;

        float positionOffset, rotationOffset;
        GetStateOffset(out positionOffset, out rotationOffset);

        // Position drift is multiplied by 70 before the 0..2 range is mapped onto 0..1. A drift of
        // about 0.03 therefore already reaches the top of the input range.
        float positionOffsetPriority = Math.NormalizeValueInRange(0, 2, 0, 1, 70f * positionOffset);
        float rotationOffsetPriority = Math.NormalizeValueInRange(0, 90, 0, 1, 20f * rotationOffset);


        float velocityPriority = Math.NormalizeValueInRange(0, 8, 0, 1, stateProcessor.GetRigidbody().velocity.magnitude);

        float distance = Vector3.Distance(this.transform.position, player.transform.position);

        float distancePriority = Mathf.Max(MinPriority, Mathf.Min(1f, 5f / Mathf.Log(Mathf.Max(Mathf.Exp(1), distance / 3f))));

        float priority = 0;

       

        // Only the larger of drift and speed counts, so the two never add up.
        priority += Mathf.Max(positionOffsetPriority, velocityPriority);

        priority += rotationOffsetPriority;

        priority += Time.time - hitEntity.LastShootTime < 0.5f ? 0.5f : 0;

        // The sum of drift-or-speed, rotation and a 0.5 bonus for a shot in the last half second
        // is halved. For example, 1 + 0.4 + 0.5 = 1.9 becomes 0.95 before distance scaling, then
        // the result is clamped to 0..1 and floored at MinPriority.
        priority /= 2;

        priority *= distancePriority;

        return Mathf.Max(MinPriority, Mathf.Clamp01(priority));
    }

    protected override void Awake()
    {
        remoteController = GetComponent<RemoteControllerCharacter>();
        stateProcessor = this.gameObject.GetComponent<AvatarStateProcessor>();
        hitEntity = this.gameObject.GetComponent<HitEntity>();
        enabled = false;
    }

    public void SpecificInit()
    {
        base.OnNetworkActive();
    }
}
