// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime and persistent (the inspector's) listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    // A listener set in the inspector: a method of an object, copied with the prefab onto the target's clone.
    [Serializable]
    public class PersistentCall
    {
        public Object Target;
        public string MethodName;
    }

    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();
        [SerializeField]
        private List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        // What the inspector's event list holds (UnityEventTools.AddPersistentListener): a method group on an Object.
        public void AddPersistentListener(UnityAction call)
        {
            persistentCalls.Add(new PersistentCall { Target = (Object)call.Target, MethodName = call.Method.Name });
        }

        public void RemoveAllListeners()
        {
            calls.Clear();
        }

        public void Invoke()
        {
            foreach (var call in persistentCalls.ToArray())
            {
                if (call.Target)
                {
                    call.Target.GetType().GetMethod(call.MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(call.Target, null);
                }
            }
            foreach (var call in calls.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            calls.Add(call);
        }

        public void RemoveAllListeners()
        {
            calls.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}
