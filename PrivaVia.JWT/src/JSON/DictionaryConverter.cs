/*
 * Newtonsoft calls ReadJson for each matching target. The whole token is loaded with
 * JToken.ReadFrom, and ToPlain then rebuilds it recursively, so objects at every depth become
 * dictionaries of plain values. Writing is left to the serializer's default handling.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaVia.JSON
{
    /// <summary>
    /// Reads JSON objects into Dictionary&lt;string, object&gt;, with nested objects as dictionaries,
    /// arrays as lists and values as plain .NET values, instead of JToken.
    /// </summary>
    public class DictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Matching typeof(object) as well means every object-typed member is read through this
            // converter, so a JSON array there becomes a List<object> and a string stays a string.
            return objectType == typeof(Dictionary<string, object>) || objectType == typeof(IDictionary<string, object>) || objectType == typeof(object);
        }

        /// <summary>
        /// With CanWrite false, the serializer writes these types itself and never calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return ToPlain(JToken.ReadFrom(reader));
        }

        private static object ToPlain(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in o.Properties())
                        dict[p.Name] = ToPlain(p.Value);
                    return dict;
                case JArray a:
                    var list = new List<object>();
                    foreach (var item in a)
                        list.Add(ToPlain(item));
                    return list;
                case JValue v:
                    return v.Value;
                default:
                    return null;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
