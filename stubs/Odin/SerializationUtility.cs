// Stand-in for Odin Serializer's entry points (Sirenix.Serialization): a plain stand-in, not Sirenix's code.
// Values are written as UTF-8 JSON by Newtonsoft.Json under Odin's Unity rules (see OdinJson); Binary carries the same JSON.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Sirenix.Serialization
{
    public enum DataFormat
    {
        Binary = 0,
        JSON = 1
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OdinSerializeAttribute : Attribute
    {
    }

    public static class SerializationUtility
    {
        public static byte[] SerializeValue<T>(T value, DataFormat format)
        {
            StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = format == DataFormat.JSON ? Formatting.Indented : Formatting.None;
                OdinJson.CreateSerializer().Serialize(writer, value, typeof(T));
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        public static T DeserializeValue<T>(byte[] bytes, DataFormat format)
        {
            using JsonTextReader reader = new JsonTextReader(new StreamReader(new MemoryStream(bytes), Encoding.UTF8));
            return OdinJson.CreateSerializer().Deserialize<T>(reader);
        }
    }
}
