// Stand-in for libmpv's JSON helper: hands on to Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace libmpv.Json
{
    public static class JsonSerializer
    {
        private static readonly Newtonsoft.Json.JsonSerializer Serializer = Newtonsoft.Json.JsonSerializer.CreateDefault();

        public static T DeserializeObject<T>(string json)
        {
            using var reader = new StringReader(json);
            return Deserialize<T>(reader);
        }

        public static T DeserializeObject<T>(Stream stream)
        {
            using var reader = new StreamReader(stream, Encoding.UTF8, true, 8192, true);
            return Deserialize<T>(reader);
        }

        public static void SerializeObject(Stream stream, object value)
        {
            using var writer = new StreamWriter(stream, new UTF8Encoding(false), 8192, true);
            Serializer.Serialize(writer, value);
        }

        private static T Deserialize<T>(TextReader reader)
        {
            using var json = new JsonTextReader(reader);
            if (typeof(T) == typeof(object))
            {
                return (T)ToPlain(JToken.ReadFrom(json));
            }
            return Serializer.Deserialize<T>(json);
        }

        // A JSON object becomes Dictionary<string, object>, an array List<object>, a value its CLR value.
        private static object ToPlain(JToken token) => token switch
        {
            JObject o => o.Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value)),
            JArray a => a.Select(ToPlain).ToList(),
            JValue v => v.Value,
            _ => null
        };
    }
}
