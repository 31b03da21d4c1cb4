// Stand-in for UnityEngine.Object (Unity is not available here): identity, destruction that makes an
// object compare equal to null, Instantiate (copies an object, its children and its components' fields)
// and the scene queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId;
        private int _instanceId = ++_nextInstanceId;
        internal bool _destroyed;

        public virtual string name { get; set; } = "";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => !(obj is null) && !obj._destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;

        public override int GetHashCode() => _instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);

        /// <summary>
        /// The flag is ignored and the object is destroyed either way; in Unity it must be true to
        /// destroy an asset, and without it the call gives an error.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

        /// <summary>A copy of a plain object; GameObject and Component override it with the whole hierarchy.</summary>
        internal virtual Object CloneObject()
        {
            // Every field is copied shallowly, serialized or not, so reference fields point at the
            // same objects as the original's. Unity copies only the serialized fields of a plain
            // object such as a ScriptableObject.
            var copy = (Object)MemberwiseClone();
            copy._instanceId = ++_nextInstanceId;
            copy.name = name + "(Clone)";
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = (T)Instantiate((Object)original, parent, false);
            Transform t = copy is GameObject go ? go.transform : (copy as Component)?.transform;
            if (t != null)
            {
                t.SetPositionAndRotation(position, rotation);
            }
            return copy;
        }

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                return original.CloneObject();
            }
            GameObject copy = GameObjectCloner.Clone(sourceObject, parent, worldPositionStays, out var map);
            return original is GameObject ? copy : map[original];
        }

        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object
        {
            return Engine.FindObjects(typeof(T), includeInactive).OfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            return Engine.FindObjects(typeof(T), includeInactive).OfType<T>().ToArray();
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
    }

    /// <summary>Copies a GameObject with its children and components, pointing references inside the copy at the copy.</summary>
    internal static class GameObjectCloner
    {
        public static GameObject Clone(GameObject source, Transform parent, bool worldPositionStays, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var pairs = new List<(Component source, Component copy)>();
            Engine.BeginLoading();
            GameObject copy;
            try
            {
                copy = CopyHierarchy(source, map, pairs);
                copy.name = source.name + "(Clone)";
                foreach (var (from, to) in pairs)
                {
                    CopyFields(from, to, map);
                }
                if (parent != null)
                {
                    copy.transform.SetParent(parent, worldPositionStays);
                }
            }
            finally
            {
                Engine.EndLoading();
            }
            return copy;
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name, source.transform.GetType());
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.SetActiveSilently(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.CopyLocalFrom(source.transform);
            pairs.Add((source.transform, copy.transform));
            foreach (Component component in source.GetComponents<Component>())
            {
                if (component is Transform)
                {
                    continue;
                }
                Component c = copy.AddComponent(component.GetType());
                map[component] = c;
                pairs.Add((component, c));
            }
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map, pairs);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Component) && type != typeof(Transform); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.Name.StartsWith("_lifecycle", StringComparison.Ordinal) || typeof(Delegate).IsAssignableFrom(field.FieldType) || !IsSerialized(field))
                    {
                        continue;
                    }
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        /// <summary>As Unity, a copy keeps the serialized fields: public or [SerializeField] ones (the engine's own components keep all but [NonSerialized] ones).</summary>
        private static bool IsSerialized(FieldInfo field)
        {
            if (field.DeclaringType.Assembly == typeof(Object).Assembly)
            {
                return !field.IsNotSerialized;
            }
            return !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField), true));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                // The copy is a new, empty event. Unity's copy keeps the serialized (persistent)
                // listeners set up in the inspector, but this one keeps none of them.
                case Events.UnityEventBase unityEvent:
                    // As in Unity, listeners added at run time stay with the original.
                    return Activator.CreateInstance(unityEvent.GetType());
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }
                    return listCopy;
                case ValueType _ when value.GetType().IsDefined(typeof(SerializableAttribute), false) && value.GetType().Assembly != typeof(Object).Assembly
                    && !value.GetType().IsPrimitive && !value.GetType().IsEnum:
                    // A serialized struct of the game's: its references inside the copy point at the copy too (value is a boxed copy).
                    foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (!field.IsInitOnly && IsSerialized(field))
                        {
                            field.SetValue(value, CopyValue(field.GetValue(value), map));
                        }
                    }
                    return value;
                // An instance of a plain class, even one marked [Serializable], is shared by the
                // original and the copy. Unity serializes such fields by value, so its copy gets
                // its own instance.
                default:
                    return value;
            }
        }
    }
}
