// Stands in for Facebook.MiniJSON (the JSON reader/writer bundled with the Facebook SDK for Unity):
// objects read as Dictionary<string, object>, arrays as List<object>, whole numbers as long, others as double.
// System.Text.Json does the reading and writing; JSONObject reads through it too.
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        static readonly JsonDocumentOptions ReadOptions = new JsonDocumentOptions { AllowTrailingCommas = true };
        static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        // Null when the text is not valid JSON; a trailing comma is let pass, as the library does.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json, ReadOptions))
                    return ToObject(doc.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object obj) => JsonSerializer.Serialize(obj, WriteOptions);

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty field in e.EnumerateObject()) dict[field.Name] = ToObject(field.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long whole) ? (object)whole : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
