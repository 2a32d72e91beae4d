/*
 * Accumulates fixed-timestep time and runs its action once each time a full interval has built up.
 */
using System;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// Runs an action once every interval seconds of FixedUpdate time.
    /// </summary>
    public class SlowUpdateProc
    {
        private readonly Action action;
        private readonly float interval;
        private float timer;

        public SlowUpdateProc(Action action, float interval)
        {
            this.action = action;
            this.interval = interval;
        }

        public void ProceedOnFixedUpdate()
        {
            timer += Time.fixedDeltaTime;
            if (timer < interval)
                return;
            // Subtracting keeps the leftover time: with interval 1 and step 0.3, the action runs
            // on the fourth call with 0.2 carried over, and at most once per call.
            timer -= interval;
            action();
        }
    }
}
