// Stand-in for UnityEngine.JsonUtility, handed on to Newtonsoft.Json with a contract resolver that keeps
// Unity's serialization rules: fields only (public ones without [NonSerialized], others with [SerializeField]),
// not readonly; field types: primitives, string, enums (as numbers), [Serializable] classes and structs,
// the engine's value types (Vector3, Color, ...), and one-level arrays and List<T> of those; no dictionaries,
// no System types such as DateTime, no UnityEngine.Object references. ISerializationCallbackReceiver is called
// on every object, nested ones too. Nulls are never written (a null string is "", a null list [], a null
// serializable object its default); nesting stops at depth 10 as in Unity. Unknown keys and values of the
// wrong kind are skipped; text that is not JSON throws ArgumentException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Unity's JsonUtility also has FromJsonOverwrite, which fills an existing object; this stub
    /// lacks it.
    /// </summary>
    public static class JsonUtility
    {
        static readonly UnityContractResolver resolver = new UnityContractResolver();

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (!UnityContractResolver.IsObjectType(type) && !(obj is Object)) return "{}";
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = resolver,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                NullValueHandling = NullValueHandling.Include,
                Culture = CultureInfo.InvariantCulture,
                FloatFormatHandling = FloatFormatHandling.DefaultValue
            });
            var sw = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(sw))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                UnityContractResolver.BeginWrite();
                try { serializer.Serialize(writer, obj, type); }
                finally { UnityContractResolver.EndWrite(); }
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (type.IsAbstract || type.IsInterface || !UnityContractResolver.IsObjectType(type))
                throw new ArgumentException("Cannot deserialize JSON to type '" + type.Name + "'");
            var token = ParseObject(json);
            var target = UnityContractResolver.NewInstance(type);
            Populate(token, target);
            return target;
        }

        static JObject ParseObject(string json)
        {
            JToken token;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                {
                    token = JToken.ReadFrom(reader);
                    while (reader.Read())
                        if (reader.TokenType != JsonToken.Comment) throw new JsonReaderException("The document root must not be followed by other values.");
                }
            }
            catch (JsonReaderException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            var obj = token as JObject;
            if (obj == null) throw new ArgumentException("JSON must represent an object type.");
            return obj;
        }

        static void Populate(JObject token, object target)
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = resolver,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                DateParseHandling = DateParseHandling.None,
                Culture = CultureInfo.InvariantCulture,
                Error = (sender, args) => args.ErrorContext.Handled = true
            });
            using (var reader = new JTokenReader(token)) serializer.Populate(reader, target);
        }
    }

    /// <summary>Newtonsoft contracts that follow Unity's serializer (see the file's header).</summary>
    sealed class UnityContractResolver : DefaultContractResolver
    {
        const int MaxDepth = 10;

        [ThreadStatic] static int writing;
        [ThreadStatic] static int depth;

        internal static void BeginWrite() { writing++; if (writing == 1) depth = 0; }

        internal static void EndWrite() { writing--; }

        // Which types -------------------------------------------------------------------------------

        static bool IsSystemType(Type t)
        {
            return t.Assembly == typeof(object).Assembly || (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.")));
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static bool IsListType(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static bool IsPrimitive(Type t)
        {
            return t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr) || t == typeof(string) || t.IsEnum;
        }

        /// <summary>A class or struct that gets an object contract (fields written as keys).</summary>
        internal static bool IsObjectType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsArray || t.IsInterface || t.IsPointer) return false;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (IsSystemType(t)) return false;
            return t.IsClass || t.IsValueType;
        }

        /// <summary>May a field of this type hold a nested object (Unity: [Serializable], not abstract, no Object).</summary>
        static bool IsNestedObjectType(Type t)
        {
            if (!IsObjectType(t) || typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsGenericTypeDefinition) return false;
            if (IsEngineType(t) && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsElementType(Type t) { return IsPrimitive(t) || IsNestedObjectType(t); }

        static bool IsFieldType(Type t)
        {
            if (IsElementType(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (IsListType(t)) return IsElementType(t.GetGenericArguments()[0]);
            return false;
        }

        static bool IsFieldSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsFieldType(f.FieldType);
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static object DefaultFor(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsListType(t)) return Activator.CreateInstance(t);
            if (IsNestedObjectType(t)) return NewInstance(t);
            return null;
        }

        // Contracts ---------------------------------------------------------------------------------

        protected override JsonContract CreateContract(Type objectType)
        {
            if (IsObjectType(objectType)) return CreateObjectContract(objectType);
            return base.CreateContract(objectType);
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            contract.MemberSerialization = MemberSerialization.Fields;
            contract.DefaultCreator = () => NewInstance(objectType);
            contract.DefaultCreatorNonPublic = false;
            contract.OverrideCreator = null;
            contract.CreatorParameters.Clear();
            contract.ItemRequired = Required.Default;
            contract.ExtensionDataGetter = null;
            contract.ExtensionDataSetter = null;
            contract.OnSerializingCallbacks.Clear();
            contract.OnSerializedCallbacks.Clear();
            contract.OnDeserializingCallbacks.Clear();
            contract.OnDeserializedCallbacks.Clear();
            contract.OnErrorCallbacks.Clear();
            bool receiver = typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType);
            contract.OnSerializingCallbacks.Add((o, c) =>
            {
                depth++;
                if (receiver) ((ISerializationCallbackReceiver)o).OnBeforeSerialize();
            });
            contract.OnSerializedCallbacks.Add((o, c) => depth--);
            if (receiver) contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
            return contract;
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var chain = new List<Type>();
            for (var t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                if (typeof(Object).IsAssignableFrom(objectType) && IsEngineType(t)) break;
                if (IsSystemType(t)) break;
                chain.Add(t);
            }
            chain.Reverse();
            var byName = new Dictionary<string, MemberInfo>();
            var order = new List<string>();
            bool engineValue = IsEngineType(objectType) && objectType.IsValueType;
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineValue ? (f.IsStatic || f.IsLiteral || !IsFieldType(f.FieldType)) : !IsFieldSerialized(f)) continue;
                    var key = JsonName(f);
                    if (!byName.ContainsKey(key)) order.Add(key);
                    byName[key] = f;
                }
            return order.Select(k => byName[k]).ToList();
        }

        // The engine's own structs keep their values in m_ fields: written as "xMin" for m_XMin.
        static string JsonName(FieldInfo f)
        {
            var n = f.Name;
            if (IsEngineType(f.DeclaringType) && n.StartsWith("m_") && n.Length > 2) n = char.ToLowerInvariant(n[2]) + n.Substring(3);
            return n;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var field = (FieldInfo)member;
            var property = base.CreateProperty(member, memberSerialization);
            property.PropertyName = JsonName(field);
            property.Readable = true;
            property.Writable = true;
            property.Ignored = false;
            property.Required = Required.Default;
            property.DefaultValueHandling = DefaultValueHandling.Include;
            property.NullValueHandling = null;
            property.TypeNameHandling = TypeNameHandling.None;
            property.Converter = null;
            property.ValueProvider = new FieldValues(field, property.ValueProvider);
            var type = field.FieldType;
            bool nests = !IsPrimitive(type);
            if (nests) property.ShouldSerialize = o => depth < MaxDepth;
            if (IsNestedObjectType(type) && !type.IsValueType) property.ObjectCreationHandling = ObjectCreationHandling.Reuse;
            return property;
        }

        /// <summary>Reads and writes a field; while writing, a null becomes the value Unity would write.</summary>
        sealed class FieldValues : IValueProvider
        {
            readonly FieldInfo field;
            readonly IValueProvider inner;
            readonly Type elementType;

            public FieldValues(FieldInfo field, IValueProvider inner)
            {
                this.field = field;
                this.inner = inner;
                var t = field.FieldType;
                elementType = t.IsArray ? t.GetElementType() : IsListType(t) ? t.GetGenericArguments()[0] : null;
                if (elementType != null && elementType.IsValueType && elementType != typeof(string)) elementType = null;
            }

            public object GetValue(object target)
            {
                var value = inner.GetValue(target);
                if (writing == 0) return value;
                if (value == null) return DefaultFor(field.FieldType);
                if (elementType != null)
                {
                    var items = (IList)value;
                    bool anyNull = false;
                    foreach (var item in items) if (item == null) { anyNull = true; break; }
                    if (anyNull)
                    {
                        var copy = field.FieldType.IsArray ? (IList)Array.CreateInstance(elementType, items.Count) : (IList)Activator.CreateInstance(field.FieldType);
                        for (int i = 0; i < items.Count; i++)
                        {
                            var item = items[i] ?? DefaultFor(elementType);
                            if (field.FieldType.IsArray) copy[i] = item; else copy.Add(item);
                        }
                        return copy;
                    }
                }
                return value;
            }

            public void SetValue(object target, object value) { inner.SetValue(target, value); }
        }
    }
}
