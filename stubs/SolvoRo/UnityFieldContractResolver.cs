// Stand-in for SolvoRo's serialization policy (the game's serializer is absent): Newtonsoft.Json contracts that follow Unity's field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SolvoRo
{
    /// <summary>
    /// Serializes fields, not properties: public fields and non-public [SerializeField] ones of the
    /// type and its bases; readonly, [NonSerialized], delegate and UnityEngine.Object fields are
    /// left out. Objects are made with their parameterless constructor when they have one (any
    /// access), otherwise without running a constructor, and their fields are then set from the
    /// data. ISerializationCallbackReceiver is called around both directions.
    /// </summary>
    internal sealed class UnityFieldContractResolver : DefaultContractResolver
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldContractResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            EqualityComparer = ReferenceEqualityComparer.Instance,
            DateParseHandling = DateParseHandling.None,
            Formatting = Formatting.None,
        };

        private static readonly JsonConverter s_pairListConverter = new KeyValuePairListDictionaryConverter();
        private static readonly JsonConverter s_objectReferenceConverter = new UnityObjectReferenceConverter();

        public UnityFieldContractResolver()
        {
            IgnoreSerializableInterface = true;
            IgnoreSerializableAttribute = true;
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);
            if (typeof(UnityEngine.Object).IsAssignableFrom(objectType))
            {
                contract.Converter = s_objectReferenceConverter;
            }
            else if (KeyValuePairListDictionaryConverter.IsComplexKeyDictionary(objectType))
            {
                contract.Converter = s_pairListConverter;
            }
            return contract;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            if (objectType.IsClass && !objectType.IsAbstract)
            {
                ConstructorInfo ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null)
                {
                    contract.DefaultCreator = () => ctor.Invoke(null);
                }
                else
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                }
                contract.DefaultCreatorNonPublic = false;
                contract.OverrideCreator = null;
                contract.CreatorParameters.Clear();
            }
            if (typeof(UnityEngine.ISerializationCallbackReceiver).IsAssignableFrom(objectType))
            {
                contract.OnSerializingCallbacks.Add((o, context) => ((UnityEngine.ISerializationCallbackReceiver)o).OnBeforeSerialize());
                contract.OnDeserializedCallbacks.Add((o, context) => ((UnityEngine.ISerializationCallbackReceiver)o).OnAfterDeserialize());
            }
            return contract;
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            List<Type> chain = new List<Type>();
            for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            List<MemberInfo> members = new List<MemberInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerializedField(field))
                    {
                        members.Add(field);
                    }
                }
            }
            return members;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            List<JsonProperty> properties = new List<JsonProperty>();
            HashSet<string> names = new HashSet<string>();
            foreach (MemberInfo member in GetSerializableMembers(type))
            {
                JsonProperty property = CreateProperty(member, MemberSerialization.Fields);
                property.Ignored = false;
                property.Readable = true;
                property.Writable = true;
                // A private field hidden by a same-named one of a subclass keeps its own entry.
                if (!names.Add(property.PropertyName))
                {
                    property.PropertyName = member.DeclaringType.Name + "." + property.PropertyName;
                    names.Add(property.PropertyName);
                }
                properties.Add(property);
            }
            return properties;
        }

        private static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsNotSerialized)
            {
                return false;
            }
            bool serializeField = field.IsDefined(typeof(UnityEngine.SerializeField), false);
            if (!field.IsPublic && !serializeField)
            {
                return false;
            }
            // Compiler-made backing fields count only with [field: SerializeField], as in Unity.
            if (field.IsDefined(typeof(CompilerGeneratedAttribute), false) && !serializeField)
            {
                return false;
            }
            Type fieldType = field.FieldType;
            return !typeof(Delegate).IsAssignableFrom(fieldType) && !typeof(UnityEngine.Object).IsAssignableFrom(fieldType);
        }
    }

    /// <summary>
    /// Writes a dictionary whose key is not a string-like value (a class such as ObjectId, a struct,
    /// object) as [{"Key":k,"Value":v},...] and reads it back in the same order.
    /// </summary>
    internal sealed class KeyValuePairListDictionaryConverter : JsonConverter
    {
        private const string KEY = "Key";
        private const string VALUE = "Value";

        internal static bool IsComplexKeyDictionary(Type type)
        {
            Type[] args = DictionaryArguments(type);
            return args != null && !IsSimpleKey(args[0]);
        }

        private static bool IsSimpleKey(Type keyType)
        {
            Type t = Nullable.GetUnderlyingType(keyType) ?? keyType;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(Guid)
                || t == typeof(DateTime) || t == typeof(DateTimeOffset) || t == typeof(TimeSpan);
        }

        private static Type[] DictionaryArguments(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
            {
                return type.GetGenericArguments();
            }
            foreach (Type i in type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    return i.GetGenericArguments();
                }
            }
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return IsComplexKeyDictionary(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            Type[] args = DictionaryArguments(value.GetType());
            writer.WriteStartArray();
            foreach (object entry in (IEnumerable)value)
            {
                Type entryType = entry.GetType();
                object key = entryType.GetProperty(KEY).GetValue(entry);
                object item = entryType.GetProperty(VALUE).GetValue(entry);
                writer.WriteStartObject();
                writer.WritePropertyName(KEY);
                serializer.Serialize(writer, key, args[0]);
                writer.WritePropertyName(VALUE);
                serializer.Serialize(writer, item, args[1]);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            if (reader.TokenType != JsonToken.StartArray)
            {
                throw new JsonSerializationException("Expected an array of key/value pairs for " + objectType + " at " + reader.Path + ".");
            }
            Type[] args = DictionaryArguments(objectType);
            Type concrete = objectType.IsInterface || objectType.IsAbstract
                ? typeof(Dictionary<,>).MakeGenericType(args)
                : objectType;
            JsonContract contract = serializer.ContractResolver.ResolveContract(concrete);
            object dictionary = contract.DefaultCreator != null ? contract.DefaultCreator() : Activator.CreateInstance(concrete, true);
            MethodInfo add = typeof(IDictionary<,>).MakeGenericType(args).GetMethod("Add");
            while (ReadToken(reader) != JsonToken.EndArray)
            {
                if (reader.TokenType != JsonToken.StartObject)
                {
                    throw new JsonSerializationException("Expected a key/value pair at " + reader.Path + ".");
                }
                object key = null;
                object item = null;
                bool hasKey = false;
                while (ReadToken(reader) != JsonToken.EndObject)
                {
                    string name = (string)reader.Value;
                    ReadToken(reader);
                    if (name == KEY)
                    {
                        key = serializer.Deserialize(reader, args[0]);
                        hasKey = true;
                    }
                    else if (name == VALUE)
                    {
                        item = serializer.Deserialize(reader, args[1]);
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                if (!hasKey || key == null)
                {
                    throw new JsonSerializationException("A key/value pair without a key at " + reader.Path + ".");
                }
                add.Invoke(dictionary, new object[] { key, item });
            }
            return dictionary;
        }

        private static JsonToken ReadToken(JsonReader reader)
        {
            if (!reader.Read())
            {
                throw new JsonSerializationException("Unexpected end of data in a key/value pair list.");
            }
            while (reader.TokenType == JsonToken.Comment)
            {
                reader.Read();
            }
            return reader.TokenType;
        }
    }

    /// <summary>
    /// Scene and asset objects are not part of the saved data: a UnityEngine.Object reaching the
    /// serializer (e.g. a list element) is written as null and read back as null.
    /// </summary>
    internal sealed class UnityObjectReferenceConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(UnityEngine.Object).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteNull();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Skip();
            return null;
        }
    }
}
