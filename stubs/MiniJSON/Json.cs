// Replacement for the MiniJSON library, which no package registry serves: the two calls the
// library makes, written over System.Text.Json. Not the original code.
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// Decodes JSON text into Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long
        /// (integers), double, bool and null. Text that is not JSON throws.
        /// </summary>
        public static object Deserialize(string json)
        {
            using (var document = JsonDocument.Parse(json))
                return ToObject(document.RootElement);
        }

        /// <summary>
        /// Encodes dictionaries, lists and collections, strings, numbers, bools and null.
        /// </summary>
        public static string Serialize(object obj)
        {
            return JsonSerializer.Serialize(obj, Options);
        }

        static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dictionary = new Dictionary<string, object>();
                    foreach (var property in element.EnumerateObject())
                        dictionary[property.Name] = ToObject(property.Value);
                    return dictionary;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in element.EnumerateArray())
                        list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    return element.TryGetInt64(out integer) ? (object)integer : element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
