// Stand-in for UnityEngine.Object: names, identity, destruction, cloning and scene-wide lookup.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId = 1;
        private readonly int instanceId = nextId++;
        internal bool destroyed;
        private string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return (name ?? string.Empty) + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || (other == null && destroyed);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!obj)
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                EngineLoop.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // For an object that has a parent, its root is moved here. Unity acts only on root
                // GameObjects and logs a warning for any other.
                go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return EngineLoop.FindObjects(type).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return EngineLoop.FindObjects(typeof(T)).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return EngineLoop.FindObjects(type).ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T clone = (T)Instantiate((Object)original, parent, false);
            Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }

        public static Object Instantiate(Object original)
        {
            return Instantiate(original, null, false);
        }

        private static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                foreach (var f in SerializedFields(original.GetType()))
                {
                    f.SetValue(copy, CloneValue(f.GetValue(original), new Dictionary<object, object>()));
                }
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            GameObject clone = EngineLoop.CloneHierarchy(sourceGo, map);
            clone.name = sourceGo.name + "(Clone)";
            if (parent != null)
            {
                clone.transform.SetParent(parent, worldPositionStays);
            }
            EngineLoop.Activate(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute)))
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f))
                    {
                        yield return f;
                    }
                }
            }
        }

        // Copies a serialized value; references to objects of the cloned hierarchy point at their clones.
        internal static object CloneValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (map.TryGetValue(value, out object mapped))
            {
                return mapped;
            }
            if (value is Object)
            {
                return value;
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CloneValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    list.Add(CloneValue(item, map));
                }
                return list;
            }
            if (!type.IsValueType && !type.IsDefined(typeof(SerializableAttribute)))
            {
                // A field holding an instance of a class without [Serializable] keeps the same
                // reference in the clone. Unity does not serialize such a field, so it does not
                // carry the value over.
                return value;
            }
            object result = type.IsValueType ? value : Activator.CreateInstance(type, true);
            if (!type.IsValueType)
            {
                // Recording the copy makes two fields that share one serializable instance within
                // the same map also share its copy. Unity's default serialization gives each field
                // its own copy.
                map[value] = result;
            }
            foreach (var f in SerializedFields(type))
            {
                f.SetValue(result, CloneValue(f.GetValue(value), map));
            }
            return result;
        }
    }

    [Flags]
    public enum HideFlags
    {
        /// <summary>
        /// Only three flags are declared, fewer than Unity's HideFlags, which also has members such
        /// as HideInInspector and NotEditable.
        /// </summary>
        None = 0,
        HideInHierarchy = 1,
        DontSave = 52
    }
}
