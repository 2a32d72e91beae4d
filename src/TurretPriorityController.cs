/*
 * Per-client priority for turret state. Each query lowers it by Step down to zero, and it jumps
 * back to MaxPriority when the turret's target changes or when fixedRiseDelay seconds have passed
 * since the last rise.
 */
using System.Collections.Generic;
using TelraRio.Character.CharacterController;
using UnityEngine;

public class TurretPriorityController : NPriorityController
{
    public const float Step = 0.1f;
    public const float MaxPriority = 0.5f;
    

    public Turret CurrentTurret;

    public const float fixedRiseDelay = 3.5f;

    private readonly Dictionary<ClientId, TurretPriority> turretPriorities = new Dictionary<ClientId, TurretPriority>();


    private class TurretPriority
    {
        public float Priority = MaxPriority;
        public HitEntity LastTarget = null;
        public float LastRiseTime = 0;
    }

    protected override float GetPriorityForPlayer(ClientId client)
    {
        if (!turretPriorities.ContainsKey(client))
        {
            turretPriorities.Add(client, new TurretPriority());
        }
        // The drop happens before the rise check, so a query that triggers a rise returns 0.5.
        // With an unchanged target, the following queries give 0.4, 0.3, 0.2, 0.1 and then about
        // 0, until 3.5 seconds after the rise.
        turretPriorities[client].Priority -= Step;
        if (turretPriorities[client].Priority < 0)
        {
            turretPriorities[client].Priority = 0;
        }

        if (turretPriorities[client].LastTarget != CurrentTurret.GetTarget() || Time.time - turretPriorities[client].LastRiseTime > fixedRiseDelay)
        {
            turretPriorities[client].Priority = MaxPriority;
            turretPriorities[client].LastTarget = CurrentTurret.GetTarget();
            turretPriorities[client].LastRiseTime = Time.time;
        }

        return turretPriorities[client].Priority;
    }
}
