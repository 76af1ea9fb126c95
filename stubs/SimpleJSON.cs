// Stand-in for SimpleJSON, which no registry serves: the calls that the project makes, over System.Text.Json.
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        protected readonly JsonElement element;

        internal JSONNode(JsonElement element) { this.element = element; }

        /// <summary>
        /// A missing key throws here, whereas SimpleJSON returns a lazily created node.
        /// </summary>
        public JSONNode this[string key] => new JSONNode(element.GetProperty(key));
        public JSONNode this[int index] => new JSONNode(element[index]);
        public JSONArray AsArray => new JSONArray(element);
        public string Value => element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonElement element) : base(element) { }
    }

    public static class JSON
    {
        public static JSONNode Parse(string text) => new JSONNode(JsonDocument.Parse(text).RootElement);
    }
}
