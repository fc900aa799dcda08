/*
 * Thin wrappers that convert to and from JSON with Newtonsoft.Json, passing no settings of their
 * own.
 */
using Newtonsoft.Json;

namespace BrivoRo.Animo.Data
{
    public static class Serializer
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
    }
}
