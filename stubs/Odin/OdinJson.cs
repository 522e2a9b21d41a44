// Stand-in for Odin Serializer's rules, carried by Newtonsoft.Json: a plain stand-in, not Sirenix's code.
// Fields as Odin's Unity policy: public, [SerializeField], [SerializeReference] or [OdinSerialize], not [NonSerialized].
// Type names where a value's type differs from the declared one, shared references kept, each MinimalBaseFormatter<T>
// found in the loaded assemblies writes its T, other UnityEngine.Objects are written as null (no reference resolver).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Sirenix.Serialization
{
    internal sealed class OdinJson : DefaultContractResolver
    {
        static readonly OdinJson resolver = new OdinJson();
        static readonly Dictionary<Type, IFormatter> formatters = new Dictionary<Type, IFormatter>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        static readonly JsonConverter box = new BoxConverter();

        internal static JsonSerializer CreateSerializer()
        {
            return JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = resolver,
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                DateParseHandling = DateParseHandling.None
            });
        }

        protected override JsonContract CreateContract(Type type)
        {
            IFormatter formatter = FindFormatter(type);
            if (formatter != null || typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                return new JsonObjectContract(type) { Converter = new FormatterConverter(formatter) };
            }
            JsonContract contract = IsSystemType(type) ? base.CreateContract(type) : CreateObjectContract(type);
            // As in Odin, a dictionary whose keys aren't strings, numbers or enums is written as its pairs (an asset key by its guid)
            if (contract is JsonDictionaryContract keyed && keyed.DictionaryKeyType is Type key && key != typeof(string) && !key.IsPrimitive && !key.IsEnum)
            {
                contract = CreateArrayContract(type);
            }
            if (contract is JsonArrayContract list && list.CollectionItemType == typeof(object)
                || contract is JsonDictionaryContract dictionary && dictionary.DictionaryValueType == typeof(object))
            {
                ((JsonContainerContract)contract).ItemConverter = box;
            }
            return contract;
        }

        protected override JsonObjectContract CreateObjectContract(Type type)
        {
            JsonObjectContract contract = base.CreateObjectContract(type);
            if (type.IsValueType)
            {
                contract.IsReference = false;
            }
            else if (!type.IsAbstract
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null)
            {
                contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(type);
                contract.DefaultCreatorNonPublic = false;
            }
            if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(type))
            {
                contract.OnSerializingCallbacks.Add((value, _) => ((ISerializationCallbackReceiver)value).OnBeforeSerialize());
                contract.OnDeserializedCallbacks.Add((value, _) => ((ISerializationCallbackReceiver)value).OnAfterDeserialize());
            }
            return contract;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            List<JsonProperty> properties = new List<JsonProperty>();
            // Odin writes Vector3, Color and similar structs with formatters of its own, but here
            // every instance field of a UnityEngine struct is written, private ones too, whatever
            // its attributes.
            bool unityStruct = type.IsValueType && type.Namespace == "UnityEngine";
            for (Type t = type; t != null; t = t.BaseType)
            {
                // Only fields are gathered here, so an auto-property marked [OdinSerialize], which
                // Odin writes, is left out.
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!unityStruct && !IsSerialized(field))
                    {
                        continue;
                    }
                    JsonProperty property = CreateProperty(field, memberSerialization);
                    property.Readable = property.Writable = true;
                    property.Ignored = false;
                    if (properties.Exists(p => p.PropertyName == property.PropertyName))
                    {
                        property.PropertyName = t.Name + "." + field.Name;
                    }
                    if (field.FieldType == typeof(object))
                    {
                        property.Converter = box;
                    }
                    properties.Add(property);
                }
            }
            return properties;
        }

        static bool IsSerialized(FieldInfo field)
        {
            if (field.IsDefined(typeof(OdinSerializeAttribute)))
            {
                return true;
            }
            if (field.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(field.FieldType))
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.IsDefined(typeof(SerializeReference));
        }

        static bool IsSystemType(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                if (t.Namespace != null && t.Namespace.StartsWith("System"))
                {
                    return true;
                }
            }
            return false;
        }

        static IFormatter FindFormatter(Type type)
        {
            string stubs = typeof(IFormatter).Assembly.GetName().Name;
            lock (formatters)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic || !scanned.Add(assembly)
                        || assembly != typeof(IFormatter).Assembly && assembly.GetReferencedAssemblies().All(a => a.Name != stubs))
                    {
                        continue;
                    }
                    foreach (Type t in assembly.GetTypes())
                    {
                        if (!t.IsAbstract && !t.ContainsGenericParameters && typeof(IFormatter).IsAssignableFrom(t))
                        {
                            IFormatter formatter = (IFormatter)Activator.CreateInstance(t);
                            formatters[formatter.SerializedType] = formatter;
                        }
                    }
                }
                for (Type t = type; t != null; t = t.BaseType)
                {
                    if (formatters.TryGetValue(t, out IFormatter formatter))
                    {
                        return formatter;
                    }
                }
                return null;
            }
        }

        // Writes and reads a value through its formatter; a UnityEngine.Object without one is written as null.
        sealed class FormatterConverter : JsonConverter
        {
            readonly IFormatter formatter;

            public FormatterConverter(IFormatter formatter)
            {
                this.formatter = formatter;
            }

            public override bool CanConvert(Type objectType) => true;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (formatter == null)
                {
                    writer.WriteNull();
                    return;
                }
                formatter.Serialize(value, new JsonDataWriter { Writer = writer, Serializer = serializer });
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (formatter == null || reader.TokenType == JsonToken.Null)
                {
                    reader.Skip();
                    return null;
                }
                return formatter.Deserialize(new JsonDataReader { Reader = reader, Serializer = serializer });
            }
        }

        // In a field, list or dictionary of type object, a primitive or an asset keeps its type ({"$type", "$value"}) as in Odin.
        sealed class BoxConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => true;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                Type type = value.GetType();
                bool asset = value is UnityEngine.Object;
                if (!asset && (!type.IsPrimitive && !type.IsEnum && !(value is decimal) || value is bool || value is long || value is double))
                {
                    serializer.Serialize(writer, value, typeof(object));
                    return;
                }
                writer.WriteStartObject();
                writer.WritePropertyName("$type");
                writer.WriteValue(type.FullName + ", " + type.Assembly.GetName().Name);
                writer.WritePropertyName("$value");
                if (asset)
                {
                    new FormatterConverter(FindFormatter(type)).WriteJson(writer, value, serializer);
                }
                else
                {
                    serializer.Serialize(writer, value);
                }
                writer.WriteEndObject();
            }

            // Newtonsoft reads a boxed primitive itself, but not an asset: its type's converter is not used after "$type"
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType != JsonToken.StartObject)
                {
                    return serializer.Deserialize(reader, objectType);
                }
                JObject box = JObject.Load(reader);
                string[] name = ((string)box["$type"])?.Split(", ");
                Type type = name?.Length == 2 && box["$value"] != null ? serializer.SerializationBinder.BindToType(name[1], name[0]) : null;
                if (type == null || !typeof(UnityEngine.Object).IsAssignableFrom(type))
                {
                    return serializer.Deserialize(box.CreateReader(), objectType);
                }
                JsonReader value = box["$value"].CreateReader();
                value.Read();
                return new FormatterConverter(FindFormatter(type)).ReadJson(value, type, null, serializer);
            }
        }
    }
}
