// Stand-in for Odin Serializer's formatter API (Sirenix.Serialization): a plain stand-in, not Sirenix's code.
// A formatter reads and writes its value through IDataReader/IDataWriter, which here wrap Newtonsoft's JsonReader/JsonWriter.
using System;
using Newtonsoft.Json;

namespace Sirenix.Serialization
{
    /// <summary>
    /// This interface is empty here, while Odin's IDataReader has its own read methods, so a
    /// formatter can read only through Serializer&lt;T&gt;.ReadValue, which needs a JsonDataReader.
    /// </summary>
    public interface IDataReader
    {
    }

    public interface IDataWriter
    {
    }

    internal sealed class JsonDataReader : IDataReader
    {
        internal JsonReader Reader;
        internal JsonSerializer Serializer;
    }

    internal sealed class JsonDataWriter : IDataWriter
    {
        internal JsonWriter Writer;
        internal JsonSerializer Serializer;
    }

    internal interface IFormatter
    {
        Type SerializedType { get; }
        object Deserialize(IDataReader reader);
        void Serialize(object value, IDataWriter writer);
    }

    public abstract class MinimalBaseFormatter<T> : IFormatter
    {
        Type IFormatter.SerializedType => typeof(T);

        object IFormatter.Deserialize(IDataReader reader)
        {
            T value = default;
            Read(ref value, reader);
            return value;
        }

        void IFormatter.Serialize(object value, IDataWriter writer)
        {
            T typed = (T)value;
            Write(ref typed, writer);
        }

        protected abstract void Read(ref T value, IDataReader reader);

        protected abstract void Write(ref T value, IDataWriter writer);
    }

    public abstract class Serializer
    {
        public static Serializer<T> Get<T>()
        {
            // This returns a new Serializer on each call, while Odin hands out a cached one per
            // type.
            return new Serializer<T>();
        }
    }

    public sealed class Serializer<T> : Serializer
    {
        internal Serializer()
        {
        }

        public T ReadValue(IDataReader reader)
        {
            JsonDataReader json = (JsonDataReader)reader;
            return json.Serializer.Deserialize<T>(json.Reader);
        }

        public void WriteValue(T value, IDataWriter writer)
        {
            JsonDataWriter json = (JsonDataWriter)writer;
            json.Serializer.Serialize(json.Writer, value, typeof(T));
        }
    }
}
