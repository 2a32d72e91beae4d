// Stand-in for the Unity player loop: calls the Unity messages of every live component, runs coroutines,
// Invoke, destruction and scene loads, frame after frame; `Run` is what the host's Main calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private class Invocation
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        private enum Wait
        {
            Frame,
            Seconds,
            Fixed,
            EndOfFrame,
            Routine,
            Operation
        }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<Coroutine, KeyValuePair<Wait, float>> waits = new Dictionary<Coroutine, KeyValuePair<Wait, float>>();
        private static readonly List<Invocation> invocations = new List<Invocation>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static readonly ConcurrentQueue<string> typedLines = new ConcurrentQueue<string>();
        private static List<Component> deferred;
        private static double lastFrame;

        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        internal static float LevelLoadTime;

        // Called once a frame before Update (network polling) and after LateUpdate (input reset).
        public static readonly List<Action> EarlyUpdateHooks = new List<Action> { Networking.NetworkTransportLoop.PollAll };
        public static readonly List<Action> EndOfFrameHooks = new List<Action>();

        // Handles one typed line (screen, click, type, key ...); returns false for an unknown command.
        public static Func<string, bool> CommandHandler = ConsoleCommands.Execute;

        public static int FrameRate { get; set; } = 60;

        // The project's Script Execution Order setting: a script type's order, 0 when unlisted; lower runs first.
        public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();

        #region Host

        // Loads the first scene and runs frames until Application.Quit.
        public static void Run(string firstScene)
        {
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    typedLines.Enqueue(line);
                }
            });
            reader.IsBackground = true;
            reader.Start();
            SceneManager.LoadScene(firstScene);
            while (!Application.isQuitting)
            {
                double started = Clock.Elapsed.TotalSeconds;
                Step();
                // Frames are paced by FrameRate, and Application.targetFrameRate is not read,
                // while Unity caps the player's frame rate by it.
                int sleep = (int)((1.0 / FrameRate - (Clock.Elapsed.TotalSeconds - started)) * 1000);
                if (sleep > 0)
                {
                    Thread.Sleep(sleep);
                }
            }
            // Only OnApplicationQuit is sent on quitting; Unity then goes on to send OnDisable and
            // OnDestroy as it unloads the objects.
            foreach (var behaviour in Behaviours())
            {
                Call(behaviour, "OnApplicationQuit", null);
            }
        }

        // Destroys every object, forgets all scenes and closes the network, so that the next load starts from nothing.
        public static void Reset()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null).ToArray())
            {
                DestroyNow(go);
            }
            objects.Clear();
            Networking.NetworkTransportLoop.Reset();
            coroutines.Clear();
            waits.Clear();
            invocations.Clear();
            destroyQueue.Clear();
            SceneManager.Reset();
            Application.ResetQuit();
            Time.timeScale = 1f;
        }

        // Creates a prefab: a template that receives no messages and is found by no lookup, for Instantiate.
        public static GameObject NewPrefab(string name)
        {
            return new GameObject(name, true);
        }

        #endregion

        #region Frame

        public static void Step()
        {
            while (typedLines.TryDequeue(out string line))
            {
                Command(line.Trim());
            }
            SceneManager.ProcessPending();
            foreach (var hook in EarlyUpdateHooks.ToArray())
            {
                hook();
            }
            double now = Clock.Elapsed.TotalSeconds;
            float unscaled = Time.frameCount == 0 ? 0f : Math.Min((float)(now - lastFrame), Time.maximumDeltaTime);
            lastFrame = now;
            Time.unscaledDeltaTime = unscaled;
            Time.unscaledTime += unscaled;
            Time.deltaTime = unscaled * Time.timeScale;
            Time.time += Time.deltaTime;

            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                float frameDelta = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Rigidbody.SimulateAll(Time.fixedDeltaTime);
                Time.deltaTime = frameDelta;
                ResumeCoroutines(Wait.Fixed);
            }
            Broadcast("Update");
            RunInvocations();
            ResumeCoroutines(Wait.Frame);
            Broadcast("LateUpdate");
            ResumeCoroutines(Wait.EndOfFrame);
            RunDestroys();
            foreach (var hook in EndOfFrameHooks.ToArray())
            {
                hook();
            }
            Time.frameCount++;
        }

        // Runs one typed line as the device (screen, touch, keyboard) would deliver it.
        public static void Command(string line)
        {
            if (line.Length == 0)
            {
                return;
            }
            if (line == "quit")
            {
                Application.Quit();
            }
            else if (CommandHandler == null || !CommandHandler(line))
            {
                Console.WriteLine("unknown command: " + line);
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours()
        {
            return objects.ToArray().Where(g => !g.destroyed && !g.IsPrefabAsset && g.activeInHierarchy)
                .SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>()
                .OrderBy(b => ExecutionOrder.TryGetValue(b.GetType(), out int order) ? order : 0);
        }

        private static void RunStarts()
        {
            foreach (var b in Behaviours().Where(b => !b.started && b.awoken && b.enabled && !b.destroyed && !DestroyPending(b)).ToArray())
            {
                b.started = true;
                if (Call(b, "Start", null) is IEnumerator routine)
                {
                    StartCoroutine(b, routine);
                }
            }
        }

        // Unity sends no Start to a component whose object is already being destroyed this frame.
        private static bool DestroyPending(Component c)
        {
            return destroyQueue.Any(p => p.Value <= Time.time && (p.Key == (object)c || p.Key == (object)c.gameObject || (p.Key is GameObject go && c.transform.IsChildOf(go.transform))));
        }

        private static void Broadcast(string message)
        {
            RunStarts();
            foreach (var b in Behaviours().ToArray())
            {
                if (b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    Call(b, message, null);
                }
            }
        }

        private static void RunInvocations()
        {
            foreach (var inv in invocations.ToArray())
            {
                if (inv.Time > Time.time || !invocations.Contains(inv))
                {
                    continue;
                }
                if (inv.Owner.destroyed)
                {
                    invocations.Remove(inv);
                    continue;
                }
                if (inv.Repeat < 0f)
                {
                    invocations.Remove(inv);
                }
                else
                {
                    inv.Time += Math.Max(inv.Repeat, 0.0001f);
                }
                if (inv.Owner.gameObject.activeInHierarchy)
                {
                    Call(inv.Owner, inv.Method, null);
                }
            }
        }

        private static void RunDestroys()
        {
            foreach (var pair in destroyQueue.ToArray())
            {
                if (pair.Value <= Time.time)
                {
                    destroyQueue.Remove(pair);
                    if (pair.Key)
                    {
                        DestroyNow(pair.Key);
                    }
                }
            }
        }

        #endregion

        #region Messages

        private static MethodInfo Find(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            if (methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args && !m.IsAbstract);
            }
            methods[key] = found;
            return found;
        }

        // Calls a Unity message or a method named in Invoke/SendMessage; an exception is logged as Unity does.
        internal static object Call(object target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name, 0);
            object[] args = null;
            if (arg != null || m == null)
            {
                MethodInfo withArg = Find(target.GetType(), name, 1);
                if (withArg != null)
                {
                    m = withArg;
                    args = new[] { arg };
                }
            }
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        // Sends a Unity message with one argument (OnApplicationFocus(bool), OnTriggerEnter(Collider) ...) to a GameObject's behaviours.
        public static void SendToAll(string message, object arg)
        {
            foreach (var b in Behaviours().ToArray())
            {
                if (b.isActiveAndEnabled)
                {
                    Call(b, message, arg);
                }
            }
        }

        #endregion

        #region Objects

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            return objects.Where(g => !g.destroyed && !g.IsPrefabAsset);
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            var live = LiveGameObjects().Where(g => g.activeInHierarchy);
            if (type == typeof(GameObject))
            {
                return live.ToArray();
            }
            return live.SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        internal static GameObject FindByPath(string path)
        {
            string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var root in LiveGameObjects().Where(g => g.transform.parent == null && g.name == parts[0]))
            {
                Transform t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        internal static void BuildScene(Action builder)
        {
            var previous = deferred;
            deferred = new List<Component>();
            try
            {
                builder();
            }
            finally
            {
                var built = deferred;
                deferred = previous;
                foreach (var c in built)
                {
                    Awaken(c);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (deferred != null)
            {
                deferred.Add(c);
            }
            else
            {
                Awaken(c);
            }
        }

        private static void Awaken(Component c)
        {
            if (c.destroyed || c.gameObject.IsPrefabAsset || !c.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour)
                {
                    Call(c, "Awake", null);
                }
            }
            if (c is Behaviour b && b.enabled && !b.enableCalled && !b.destroyed && c.gameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                if (c is MonoBehaviour)
                {
                    Call(c, "OnEnable", null);
                }
            }
        }

        private static void Disable(Component c)
        {
            if (c is Behaviour b && b.enableCalled)
            {
                b.enableCalled = false;
                if (c is MonoBehaviour)
                {
                    Call(c, "OnDisable", null);
                }
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            var all = go.GetComponentsInChildren(typeof(Component), true);
            if (deferred != null)
            {
                if (active)
                {
                    deferred.AddRange(all);
                }
                return;
            }
            foreach (var c in all)
            {
                if (active)
                {
                    Awaken(c);
                }
                else if (!c.gameObject.activeInHierarchy)
                {
                    Disable(c);
                    if (c is MonoBehaviour m)
                    {
                        StopCoroutine(m, null, null);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.enabled)
            {
                if (deferred != null)
                {
                    deferred.Add(b);
                }
                else
                {
                    Awaken(b);
                }
            }
            else
            {
                Disable(b);
            }
        }

        // Clones a GameObject and its children with their components' serialized values; no message is sent yet.
        internal static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var previous = deferred;
            deferred = new List<Component>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneObject(source, null, map, pairs);
            foreach (var pair in pairs)
            {
                foreach (var f in Object.SerializedFields(pair.Key.GetType()))
                {
                    f.SetValue(pair.Value, Object.CloneValue(f.GetValue(pair.Key), map));
                }
                if (pair.Key is Behaviour b)
                {
                    ((Behaviour)pair.Value).enabled = b.enabled;
                }
            }
            deferred = previous;
            return clone;
        }

        private static GameObject CloneObject(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(source.name, false);
            go.SetActive(source.activeSelf);
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            if (source.transform.GetType() != typeof(Transform))
            {
                go.AddComponent(source.transform.GetType());
            }
            map[source.transform] = go.transform;
            pairs.Add(new KeyValuePair<Component, Component>(source.transform, go.transform));
            go.transform.SetParent(parent, false);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Skip(1).Where(c => !c.destroyed).ToArray())
            {
                var copy = go.AddComponent(c.GetType());
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform)
            {
                CloneObject(child.gameObject, go.transform, map, pairs);
            }
            return go;
        }

        // Sends Awake and OnEnable to a new clone's active components.
        internal static void Activate(GameObject clone)
        {
            foreach (var c in clone.GetComponentsInChildren(typeof(Component), true))
            {
                Awaken(c);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var c in go.components.ToArray())
                {
                    DestroyComponent(c);
                }
                go.destroyed = true;
                go.transform.SetParent(null, false);
                objects.Remove(go);
            }
            else if (obj is Component c && !(obj is Transform))
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            Disable(c);
            if (c is MonoBehaviour m)
            {
                StopCoroutine(m, null, null);
                CancelInvoke(m, null);
                if (c.awoken)
                {
                    Call(c, "OnDestroy", null);
                }
            }
            c.destroyed = true;
        }

        #endregion

        #region Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner, Root = routine };
            co.Stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.Owner == (object)owner && (co == null || c == co) && (routine == null || c.Root == routine))
                {
                    c.Done = true;
                    coroutines.Remove(c);
                    waits.Remove(c);
                }
            }
        }

        private static void Advance(Coroutine co)
        {
            while (!co.Done)
            {
                IEnumerator top = co.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    co.Stack.Clear();
                }
                if (!more)
                {
                    if (co.Stack.Count > 0)
                    {
                        co.Stack.Pop();
                    }
                    if (co.Stack.Count == 0)
                    {
                        co.Done = true;
                        coroutines.Remove(co);
                        waits.Remove(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.Stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds s)
                {
                    waits[co] = new KeyValuePair<Wait, float>(Wait.Seconds, Time.time + s.Seconds);
                }
                else if (y is WaitForFixedUpdate)
                {
                    waits[co] = new KeyValuePair<Wait, float>(Wait.Fixed, 0f);
                }
                else if (y is WaitForEndOfFrame)
                {
                    waits[co] = new KeyValuePair<Wait, float>(Wait.EndOfFrame, 0f);
                }
                else if (y is Coroutine || y is AsyncOperation)
                {
                    co.Waiting = y;
                    waits[co] = new KeyValuePair<Wait, float>(y is Coroutine ? Wait.Routine : Wait.Operation, 0f);
                }
                else
                {
                    waits[co] = new KeyValuePair<Wait, float>(Wait.Frame, Time.frameCount);
                }
                return;
            }
        }

        private static void ResumeCoroutines(Wait phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.Done || !waits.TryGetValue(co, out var wait) || co.Owner.destroyed)
                {
                    continue;
                }
                bool ready;
                switch (wait.Key)
                {
                    case Wait.Seconds:
                        ready = phase == Wait.Frame && Time.time >= wait.Value;
                        break;
                    case Wait.Routine:
                        ready = phase == Wait.Frame && ((Coroutine)co.Waiting).Done;
                        break;
                    case Wait.Operation:
                        ready = phase == Wait.Frame && ((AsyncOperation)co.Waiting).isDone;
                        break;
                    case Wait.Frame:
                        ready = phase == Wait.Frame && wait.Value < Time.frameCount;
                        break;
                    default:
                        ready = wait.Key == phase;
                        break;
                }
                if (ready)
                {
                    waits.Remove(co);
                    Advance(co);
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invocations.Add(new Invocation { Owner = owner, Method = method, Time = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invocations.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invocations.Any(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        #endregion
    }
}
