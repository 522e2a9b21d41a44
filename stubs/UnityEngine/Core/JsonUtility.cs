// Stand-in for UnityEngine.JsonUtility on Newtonsoft.Json: a plain stand-in, not Unity's code.
// Unity's field rules; a Unity Object field is read from {"instanceID": N} as the live object with that id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
            UnitySerialization.FillNulls(objectToOverwrite, 0);
        }

        private sealed class Resolver : DefaultContractResolver
        {
            private static readonly ObjectReference reference = new ObjectReference();

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
                => UnitySerialization.Fields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                FieldInfo field = (FieldInfo)member;
                Type type = field.FieldType;
                Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
                property.Readable = true;
                property.Writable = true;
                if (typeof(Object).IsAssignableFrom(type))
                {
                    property.Converter = reference;
                }
                else if (element != null && typeof(Object).IsAssignableFrom(element))
                {
                    property.ItemConverter = reference;
                }
                if (UnitySerialization.IsReference(field))
                {
                    // Such fields carry their runtime type in Newtonsoft's $type property, a
                    // format unlike the reference list Unity's JsonUtility writes.
                    property.TypeNameHandling = TypeNameHandling.Auto;
                }
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => UnitySerialization.New(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }
        }

        private sealed class ObjectReference : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.InstanceId : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                Object found = Object.FindById((int?)JObject.Load(reader)["instanceID"] ?? 0);
                return objectType.IsInstanceOfType(found) ? found : null;
            }
        }
    }
}
