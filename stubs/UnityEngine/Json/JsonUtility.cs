// Stand-in for UnityEngine.JsonUtility (Unity is not available here): Unity's field rules (public fields and
// [SerializeField] private fields of serializable types, no properties, [NonSerialized] skipped, references to
// engine objects left out), with the JSON itself handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        /// <summary>
        /// Any value goes to Newtonsoft as it is, so a top-level array or primitive comes out as a
        /// JSON array or value, whereas Unity supports only objects at the top level and writes an
        /// array as {}.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            return obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, _settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            }
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, type, _settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, _settings);
        }

        private sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Base classes' fields first, as Unity writes them.
                var members = new List<MemberInfo>();
                var names = new HashSet<string>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                {
                    int index = 0;
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsInitOnly
                            && IsSerializable(field.FieldType) && names.Add(field.Name))
                        {
                            members.Insert(index++, field);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                // Overwriting keeps nested objects (only the fields given change) but replaces whole lists.
                if (property.PropertyType.IsArray || property.PropertyType.IsGenericType)
                {
                    property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                }
                return property;
            }

            private static bool IsSerializable(Type type)
            {
                if (type.IsArray)
                {
                    return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsSerializable(type.GetGenericArguments()[0]);
                }
                if (typeof(Object).IsAssignableFrom(type) || type.IsGenericType || type.IsAbstract || type.IsInterface)
                {
                    return false;
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsDefined(typeof(SerializableAttribute), false);
            }
        }
    }
}
