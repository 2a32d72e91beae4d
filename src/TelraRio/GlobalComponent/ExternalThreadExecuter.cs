/*
 * Starts one background thread when the static instance is created and feeds it through a locked
 * queue. Run enqueues an action and pulses; the worker waits while the queue is empty, takes one
 * action and runs it outside the lock, so new work can be queued meanwhile. An action's exception
 * is logged and the loop continues. As a background thread, it does not keep the process alive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// One background worker that runs queued actions one by one, in the order they were queued.
    /// </summary>
    public class ExternalThreadExecuter
    {
        public static readonly ExternalThreadExecuter Instance = new ExternalThreadExecuter();

        private readonly Queue<Action> actions = new Queue<Action>();

        private ExternalThreadExecuter()
        {
            new Thread(Work) { IsBackground = true, Name = "ExternalThreadExecuter" }.Start();
        }

        public void Run(Action action)
        {
            lock (actions)
            {
                actions.Enqueue(action);
                Monitor.Pulse(actions);
            }
        }

        private void Work()
        {
            while (true)
            {
                Action action;
                lock (actions)
                {
                    // A while loop rather than an if: the worker checks the queue again after
                    // every wake-up.
                    while (actions.Count == 0)
                        Monitor.Wait(actions);
                    action = actions.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
