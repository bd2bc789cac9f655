// Stand-in for UnityEngine.JsonUtility (Unity engine, not available here): Unity's field rules on top of Newtonsoft.Json.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Recreates Unity's field rules on top of Newtonsoft.Json. The rules cover which fields are
    /// written, base-class fields first, the nesting limit of 10, empty values for null strings and
    /// collections, and the serialization callbacks. Deviations from Unity are noted where they
    /// occur.
    /// </summary>
    public static class JsonUtility
    {
        private const int MaxNestingDepth = 10;

        private static readonly ConcurrentDictionary<Type, FieldInfo[]> m_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        private static readonly JsonSerializer m_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None
        });

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            using StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using JsonTextWriter writer = new JsonTextWriter(text);
            writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
            writer.Indentation = 4;
            // Any value is handed to Newtonsoft.Json here, so a top-level array, list or primitive
            // is written as JSON. Unity's JsonUtility only handles an object or struct at the top
            // level.
            m_Serializer.Serialize(writer, obj);
            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            try
            {
                using JsonTextReader reader = new JsonTextReader(new StringReader(json));
                return m_Serializer.Deserialize(reader, type);
            }
            catch (JsonException exception)
            {
                throw new ArgumentException("JSON parse error: " + exception.Message, exception);
            }
        }

        private static FieldInfo[] GetSerializedFields(Type type)
        {
            return m_Fields.GetOrAdd(type, FindSerializedFields);
        }

        private static FieldInfo[] FindSerializedFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            HashSet<string> names = new HashSet<string>();
            for (Type current = type; current != null && current != typeof(object) && current != typeof(ValueType); current = current.BaseType)
            {
                int insertAt = 0;
                foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), true);
                    if (serialized && !field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsInitOnly && IsSerializableType(field.FieldType, true) && names.Add(field.Name))
                    {
                        fields.Insert(insertAt++, field);
                    }
                }
            }
            return fields.ToArray();
        }

        private static bool IsSerializableType(Type type, bool allowCollection)
        {
            if ((type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr)) || type == typeof(string) || type.IsEnum)
            {
                return true;
            }
            Type element = GetElementType(type);
            if (element != null)
            {
                return allowCollection && IsSerializableType(element, false);
            }
            // Fields that reference a UnityEngine.Object are left out entirely. Unity's
            // JsonUtility writes such a reference as an object holding its instance ID.
            if (type.IsAbstract || type.IsInterface || type.IsPointer || typeof(Object).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System.")))
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static Type GetElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 ? type.GetElementType() : typeof(void);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && type != typeof(string) && GetElementType(type) == null;
        }

        private static object CreateInstance(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        private static object CreateEmpty(Type type)
        {
            if (type == typeof(string))
            {
                return "";
            }
            return type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type);
        }

        private static void FillNullFields(object target, int depth)
        {
            foreach (FieldInfo field in GetSerializedFields(target.GetType()))
            {
                Type type = field.FieldType;
                bool fill = GetElementType(type) != null || (IsSerializableClass(type) && depth < MaxNestingDepth);
                if (fill && field.GetValue(target) == null)
                {
                    object value = type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : CreateInstance(type);
                    if (GetElementType(type) == null)
                    {
                        FillNullFields(value, depth + 1);
                    }
                    field.SetValue(target, value);
                }
                else if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && depth < MaxNestingDepth)
                {
                    object boxed = field.GetValue(target);
                    FillNullFields(boxed, depth + 1);
                    field.SetValue(target, boxed);
                }
            }
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return GetSerializedFields(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                FieldInfo field = (FieldInfo)member;
                property.PropertyName = field.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                if (field.FieldType == typeof(string) || GetElementType(field.FieldType) != null)
                {
                    property.ValueProvider = new NonNullValueProvider(property.ValueProvider, field.FieldType);
                }
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.OverrideCreator = null;
                contract.DefaultCreatorNonPublic = false;
                if (!objectType.IsValueType)
                {
                    contract.DefaultCreator = () => CreateInstance(objectType);
                }
                contract.OnDeserializedCallbacks.Add((target, context) => FillNullFields(target, 1));
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((target, context) => ((ISerializationCallbackReceiver)target).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((target, context) => ((ISerializationCallbackReceiver)target).OnAfterDeserialize());
                }
                return contract;
            }
        }

        private sealed class NonNullValueProvider : IValueProvider
        {
            private readonly IValueProvider m_Inner;
            private readonly Type m_Type;

            public NonNullValueProvider(IValueProvider inner, Type type)
            {
                m_Inner = inner;
                m_Type = type;
            }

            public object GetValue(object target)
            {
                return m_Inner.GetValue(target) ?? CreateEmpty(m_Type);
            }

            public void SetValue(object target, object value)
            {
                m_Inner.SetValue(target, value);
            }
        }
    }
}
