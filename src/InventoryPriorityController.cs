/*
 * Lets inventory state go to each client at most once per Timeout seconds, unless a raise is
 * pending. Each client gets its own record on first scoring, created with a raise pending so the
 * first score is full. RaisePriority marks every known client. A full score restarts the timer and
 * clears the flag.
 */
using TelraRio.Network;

using System.Collections.Generic;

using UnityEngine;

public class InventoryPriorityController : NPriorityController
{
    public const float Timeout = 5;
    private const float PriorityUp = 1;

    private Dictionary<ClientId, InvetoryPriority> InvetoryPriorities = 
        new Dictionary<ClientId, InvetoryPriority>();

    class InvetoryPriority
    {
        public float lastTime = 0.0f;
        public bool isRaisePriority = false;
        public float priority = PriorityUp;
    }

    public override void RaisePriority()
    {
        foreach (var priority in InvetoryPriorities)
        {
            priority.Value.isRaisePriority = true;
        }
    }

    protected override float GetPriorityForPlayer(ClientId client)
    {
        if (!InvetoryPriorities.ContainsKey(client))
        {
            InvetoryPriorities.Add(client, new InvetoryPriority()
            {
                isRaisePriority = true
            });
        }

        InvetoryPriority priority = InvetoryPriorities[client];

        // Example: after a full score at 10 s, asking at 12 s with no raise gives 0. Asking at 15
        // s gives 1 and restarts the window.
        if (Time.time - priority.lastTime >= Timeout || priority.isRaisePriority)
        {
            priority.priority = PriorityUp;
            priority.lastTime = Time.time;
            priority.isRaisePriority = false;
        }
        else
        {
            priority.priority = 0;
        }

        return priority.priority;
    }

    protected override bool IsAvaibleToSend(ClientId client)
    {
        // Checked without taking the send slot, so the score that follows still gets it.
        InvetoryPriority priority;
        // A client with no record yet counts as ready.
        return !InvetoryPriorities.TryGetValue(client, out priority) || priority.isRaisePriority || Time.time - priority.lastTime >= Timeout;
    }

    public void SpecificInit()
    {
        base.OnNetworkActive();
    }
}
