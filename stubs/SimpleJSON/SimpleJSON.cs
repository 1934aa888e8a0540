// Stand-in for the SimpleJSON parser, which no package registry serves: only the members that
// the scripts call, with the parsing handed to System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return new JSONNode(JsonSerializer.Deserialize<JsonElement>(aJSON));
        }
    }

    /// <summary>
    /// One JSON value. A missing key gives an empty node, which reads as 0, false and an empty
    /// array.
    /// </summary>
    public class JSONNode
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly JsonElement element;

        public JSONNode(JsonElement element)
        {
            this.element = element;
        }

        public JSONNode this[string aKey] => new JSONNode(element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out var value) ? value : default);

        public bool HasKey(string aKey)
        {
            return this[aKey].element.ValueKind != JsonValueKind.Undefined;
        }

        public int AsInt => element.ValueKind == JsonValueKind.Number ? (int)element.GetDouble() : 0;

        public bool AsBool => element.ValueKind == JsonValueKind.True;

        public IEnumerable<KeyValuePair<string, JSONNode>> AsArray => element.ValueKind == JsonValueKind.Array
            ? element.EnumerateArray().Select(e => new KeyValuePair<string, JSONNode>("", new JSONNode(e)))
            : Enumerable.Empty<KeyValuePair<string, JSONNode>>();

        /// <summary>
        /// The node as JSON text: a string keeps its quotes, and letters outside ASCII are not
        /// escaped.
        /// </summary>
        public override string ToString()
        {
            return element.ValueKind == JsonValueKind.Undefined ? "" : JsonSerializer.Serialize(element, options);
        }
    }
}
