// Stand-in for UnityEngine.GameObject: a named, layered, taggable holder of components in a scene hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene ownerScene;
        internal bool isPrefab;

        internal bool IsPrefabAsset
        {
            get { return transform.root.gameObject.isPrefab; }
        }
        private bool activeSelfValue = true;
        private Transform transformValue;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            isPrefab = prefab;
            ownerScene = prefab ? default(Scene) : SceneManager.SceneForNewObjects;
            transformValue = new Transform();
            transformValue.Attach(this);
            components.Add(transformValue);
            EngineLoop.Register(this);
        }

        public Transform transform
        {
            get { return transformValue; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here, unlike Unity, whose layer setter rejects values outside 0 to 31
        /// with an error.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// The setter takes any string, unlike Unity, which throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                return activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
            }
        }

        public Scene scene
        {
            get { return transform.parent != null ? transform.root.gameObject.ownerScene : ownerScene; }
        }

        public bool isStatic { get; set; }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (wasActive != activeInHierarchy)
            {
                EngineLoop.ActiveChanged(this, activeInHierarchy);
            }
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                var replacement = (Transform)Activator.CreateInstance(componentType, true);
                replacement.Attach(this);
                transformValue.CopyTo(replacement);
                components[0] = replacement;
                transformValue = replacement;
                return replacement;
            }
            // RequireComponent attributes are not honored here: only the requested type is
            // created. Unity adds the required components first.
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.Attach(this);
            components.Add(component);
            EngineLoop.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public Component GetComponentInChildren(Type type)
        {
            return (Component)GetComponentsInChildren(type, false).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var result = new List<Component>();
            Collect(transform, type, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect(Transform t, Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            result.AddRange(t.gameObject.GetComponents(type));
            foreach (Transform child in t)
            {
                Collect(child, type, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>()
        {
            // Every ancestor is searched, inactive ones included, unlike Unity's
            // GetComponentInParent, which by default skips components on inactive objects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>()
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                result.AddRange(t.gameObject.GetComponents<T>());
            }
            return result.ToArray();
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null);
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToArray())
            {
                EngineLoop.Call(c, methodName, value);
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                return EngineLoop.FindByPath(name);
            }
            return EngineLoop.LiveGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array in this stub, unlike Unity, which
            // throws.
            return EngineLoop.LiveGameObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                    go.AddComponent<CapsuleCollider>();
                    break;
                // Cylinder, Cube, Plane and Quad all get a BoxCollider here, and no mesh is
                // assigned. Unity gives a Cylinder a CapsuleCollider and a Plane or Quad a
                // MeshCollider, and it fills the MeshFilter with the primitive's mesh.
                default:
                    go.AddComponent<BoxCollider>();
                    break;
            }
            return go;
        }

        internal void MoveToScene(Scene target)
        {
            ownerScene = target;
        }
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }
}
