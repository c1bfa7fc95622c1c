// Stand-in for SolvoRo's SerializationUtility (the game's serializer is absent): a real round trip of values through a stream, handed on to Newtonsoft.Json.
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace SolvoRo
{
    /// <summary>
    /// Writes a value as UTF-8 JSON into the stream and reads it back. Fields are serialized as
    /// Unity does (public and [SerializeField] ones), a field of a base type keeps the subclass it
    /// holds ($type written where the runtime type differs from the declared one), and
    /// dictionaries with class keys are written as arrays of key/value pairs. The stream is left
    /// open; after SerializeValue its Position is just past the written bytes.
    /// </summary>
    public static class SerializationUtility
    {
        private static readonly UTF8Encoding s_encoding = new UTF8Encoding(false, true);

        public static void SerializeValue<T>(T value, Stream stream)
        {
            JsonSerializer serializer = JsonSerializer.Create(UnityFieldContractResolver.Settings);
            using (StreamWriter streamWriter = new StreamWriter(stream, s_encoding, 4096, true))
            using (JsonTextWriter writer = new JsonTextWriter(streamWriter))
            {
                writer.CloseOutput = false;
                serializer.Serialize(writer, value, typeof(T));
                writer.Flush();
            }
        }

        public static T DeserializeValue<T>(Stream stream)
        {
            JsonSerializer serializer = JsonSerializer.Create(UnityFieldContractResolver.Settings);
            using (StreamReader streamReader = new StreamReader(stream, s_encoding, false, 4096, true))
            using (JsonTextReader reader = new JsonTextReader(streamReader))
            {
                reader.CloseInput = false;
                T result = serializer.Deserialize<T>(reader);
                if (reader.Read())
                {
                    throw new JsonSerializationException("Unexpected data after the serialized value at " + reader.Path + ".");
                }
                return result;
            }
        }
    }
}
