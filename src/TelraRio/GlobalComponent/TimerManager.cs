using System;
using System.Collections;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// Calls actions back after a delay. Created on first use and kept across scenes.
    /// </summary>
    public class TimerManager : MonoBehaviour
    {
        private static TimerManager singletone;

        public static TimerManager Singletone
        {
            get
            {
                if (!singletone)
                {
                    singletone = new GameObject("TimerManager").AddComponent<TimerManager>();
                    DontDestroyOnLoad(singletone.gameObject);
                }
                return singletone;
            }
        }

        /// <summary>
        /// Calls the action once after delay seconds; 0 means the next frame.
        /// </summary>
        public void StartTimer(Action action, float delay)
        {
            StartCoroutine(Run(action, delay));
        }

        private IEnumerator Run(Action action, float delay)
        {
            if (delay > 0)
                yield return new WaitForSeconds(delay);
            else
                yield return null;
            action();
        }
    }
}
