/*
 * Priority for projectiles from their speed, with a one-time boost after spawn.
 */
using TelraRio;
using TelraRio.Network;
using UnityEngine;

public class ProjectilePriorityController : NPriorityController
{
    private const float MaxVelocity = 10;
    private const float MinProjectilePriority = 0.1f;
    private Rigidbody rbody;

    protected override float GetPriorityForPlayer(ClientId client)
    {
        // Speed over MaxVelocity, clamped to 0.1–1; e.g. 5 gives 0.5, and it is 1 before Start
        // finds a rigidbody or without one.
        float velocityPriority = (rbody == null) ? 1 : Mathf.Max(MinProjectilePriority, Mathf.Clamp01(rbody.velocity.magnitude / MaxVelocity));
        if (SpawnPriority)
        {
            // Cleared on first read, so only one call gets the tenfold value.
            SpawnPriority = false;
            return velocityPriority * SpawnPriorityMultiplier;
        }
        return velocityPriority;
    }

    void Start()
    {
        rbody = gameObject.GetComponent<Rigidbody>(); 
    } 
}
