using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// Runs actions queued from any thread on the main thread, in order, during Update.
    /// The queue is static so actions queued across a scene change are not lost.
    /// </summary>
    public class MainThreadExecuter : MonoBehaviour
    {
        private static readonly Queue<Action> actions = new Queue<Action>();

        public static MainThreadExecuter Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        public void Run(Action action)
        {
            lock (actions)
            {
                actions.Enqueue(action);
            }
        }

        private void Update()
        {
            while (true)
            {
                Action action;
                lock (actions)
                {
                    if (actions.Count == 0)
                        return;
                    action = actions.Dequeue();
                }
                action();
            }
        }
    }
}
