// Stand-in for Unity's coroutine and yield-instruction types; EngineLoop runs them.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal readonly System.Collections.Generic.Stack<IEnumerator> Stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal object Waiting;
        internal bool Done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < until; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress
        {
            // Jumps from 0.9 straight to 1 on completion, while Unity's progress climbs from 0 as
            // the load proceeds.
            get { return isDone ? 1f : 0.9f; }
        }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.Call(so, "Awake", null);
            EngineLoop.Call(so, "OnEnable", null);
            return so;
        }
    }
}
