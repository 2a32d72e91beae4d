/*
 * Per-client priority for a pickup spawner, driven by its timer rather than by movement. Each
 * client has its own PickupTimes: a periodic heartbeat returns full priority, and a rise window
 * after the spawner's timer crosses zero keeps priority up for about a second. Controlled spawners
 * use a slower heartbeat unless they are spawning, and can bypass the base sector checks when they
 * need an update.
 */
using System.Collections.Generic;
using TelraRio.Character;
using TelraRio.GlobalComponent;
using TelraRio.PickUps;

namespace TelraRio.Network
{
    public class PickupSpawnerStatePriorityController : NPriorityController
	{
        /// <summary>
        /// Per-client timing state, created on first query; the times are UnityEngine.Time.time
        /// values.
        /// </summary>
        public class PickupTimes
        {
            public float lastTime = 0.0f;
            public float lastRiseTime = 0.0f;
            public float riseTimer = 0.0f;
            public float lastPickupSpawnerTimerValue = 0.0f;
        }

        /// <summary>
        /// Seconds between heartbeats for uncontrolled and controlled spawners.
        /// </summary>
        const float updateDelay = 3.0f;
        const float updateDelayForControlled = 6.0f;
        const float riseTime = 1.0f;
        const float priorityStap = 1.0f;
        PickupSpawner pickupSpawner;

        private Dictionary<ClientId, PickupTimes> pickupTimes = new Dictionary<ClientId, PickupTimes>();

        protected override float GetPriorityForPlayer(ClientId client)
        {
            return !pickupSpawner.IsControlled() ? GetPriorityForSimplePickUp(client) : GetPriorityForControlledPickUp(client);
        }

        float GetPriorityForControlledPickUp(ClientId client)
        {
            if (pickupSpawner.ProceedSpawn())
            {
                return GetPriorityForSimplePickUp(client);
            }

            if (!pickupTimes.ContainsKey(client))
                pickupTimes.Add(client, new PickupTimes());
            var times = pickupTimes[client];

            // The heartbeat returns before the timer value is recorded, so a crossing during this
            // call is still seen on the next one.
            if (UnityEngine.Time.time - times.lastTime > updateDelayForControlled)
            {
                times.lastTime = UnityEngine.Time.time;
                return priorityStap;
            }

            // Equal exactly when the timer changed sign across zero since the last call, e.g. from
            // 0.5 to 0 or from 0 to 2.
            if ((times.lastPickupSpawnerTimerValue > 0.0f)
                ==
                (pickupSpawner.Timer <= 0.0f))
            {
                times.riseTimer = riseTime;
            }
            times.lastPickupSpawnerTimerValue = pickupSpawner.Timer;

            // Counts the window down by the time since the last call, riseTime seconds from the
            // crossing.
            times.riseTimer -= UnityEngine.Time.time - times.lastRiseTime;
            if (times.riseTimer > 0.0f)
            {
                times.lastRiseTime = UnityEngine.Time.time;
                return priorityStap;
            }
            times.lastRiseTime = UnityEngine.Time.time;

            return 0.0f;
        }

        float GetPriorityForSimplePickUp(ClientId client)
        {
            float priority = 0.0f;

            if (!pickupTimes.ContainsKey(client))
                pickupTimes.Add(client, new PickupTimes());
            var times = pickupTimes[client];

            // The same zero-crossing test as in the controlled path, written out.
            if (((times.lastPickupSpawnerTimerValue > 0.0f) && (pickupSpawner.Timer <= 0.0f)) || ((times.lastPickupSpawnerTimerValue <= 0.0f) && (pickupSpawner.Timer > 0.0f)))
            {
                times.riseTimer = riseTime;
            }

            if (UnityEngine.Time.time - times.lastTime > updateDelay)
            {
                priority = priorityStap;
                times.lastTime = UnityEngine.Time.time;
            } else
            {
                // Outside the heartbeat, priority stays up in the rise window or while the timer
                // is running and below one second.
                priority = ((times.riseTimer > 0.0f) || ((pickupSpawner.NormalizedTimerValue > 0.0f) && (pickupSpawner.Timer < 1.0f))) ? priorityStap : 0.0f;
            }
            times.riseTimer -= UnityEngine.Time.time - times.lastRiseTime;
            times.lastRiseTime = UnityEngine.Time.time;
            times.lastPickupSpawnerTimerValue = pickupSpawner.Timer;

            return priority;
        }

        protected override bool IsAvaibleToSend(ClientId client)
        {
            // A controlled spawner needing an update with positive priority is sendable even
            // without the base avatar and sector checks.
            return (pickupSpawner.IsControlled() && pickupSpawner.NeedNetworkUpdate() && GetPriorityForPlayer(client) > 0.0f) || base.IsAvaibleToSend(client);
        }

        protected override void Awake()
        {
            base.Awake();
            pickupSpawner = GetComponent<PickupSpawner>();
        }
    }
}
