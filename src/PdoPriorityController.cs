/*
 * Priority for a pseudo-dynamic object from how far it has moved and turned since the last
 * snapshot and how fast it moves, scaled down for distant players.
 */
using System;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.NState;
using UnityEngine;
using Math = TelraRio.Character.Utils.Math;
using Object = UnityEngine.Object;
using Random = System.Random;


public class PdoPriorityController : NPriorityController
{
    private PseudoDynamicObject pdo;
    private PdoStateProcessor stateProcessor;

    protected override void Awake()
    {
        base.Awake();
        pdo = GetComponent<PseudoDynamicObject>();
        stateProcessor = GetComponent<PdoStateProcessor>();
    }


    protected override float GetPriorityForPlayer(ClientId client)
    {
        NPlayer avatar;
        if (!AvatarManager.Instance.ServerOnlyAvatarList.TryGetValue(client, out avatar))
        {
            return 0;
        }

        TelraRio.Character.CharacterController.Player player = avatar.Player;
        
        float positionOffset, rotationOffset;
        GetStateOffset(out positionOffset, out rotationOffset);
        float positionOffsetPriority, rotationOffsetPriority, velocityPriority;
        // Offsets are scaled before Math.NormalizeValueInRange maps them with the ranges 0–2 and
        // 0–90; speed uses 0–8 unscaled.
        positionOffsetPriority = Math.NormalizeValueInRange(0, 2, 0, 1, positionOffset * 70f);
        rotationOffsetPriority = Math.NormalizeValueInRange(0, 90, 0, 1, rotationOffset * 20f);
        velocityPriority = Math.NormalizeValueInRange(0, 8, 0, 1, stateProcessor.GetRigidbody().velocity.magnitude);

        float playerDistance = Vector3.Distance(transform.position, player.transform.position);
        // The log is at least 1, so the factor is 1 up to about 445 units (distance/3 above e^5);
        // at 3000 units it is 5/ln 1000, about 0.72, floored at MinPriority.
        float distancePriority = Mathf.Max(MinPriority, Mathf.Min(1, 5/Mathf.Log(Mathf.Max(Mathf.Exp(1), playerDistance/3))));
        float priority = 0;
        priority += Mathf.Max(positionOffsetPriority, velocityPriority);
        priority += rotationOffsetPriority;
        // Mean of the larger of the position and speed terms and the rotation term.
        priority /= 2;
        priority *= distancePriority;
        // Never below MinPriority, so IsAvaibleToSend's positive check passes whenever the client
        // has an avatar.
        return Mathf.Max(Mathf.Clamp01(priority), MinPriority);
    }

    protected override void FixedUpdate()
    {
        // Sends only once the object has become dynamic.
        if (pdo.AlreadyDynamic)
        {
            base.FixedUpdate();
        }
    }
}
