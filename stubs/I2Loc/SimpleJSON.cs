// Stand-in for I2 Localization's I2.Loc.SimpleJSON (a small JSON reader), here over Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace I2.Loc.SimpleJSON
{
    public class JSONNode : IEnumerable<KeyValuePair<string, JSONNode>>
    {
        readonly JToken _token;
        public JSONNode(JToken token) => _token = token;

        public JSONNode this[string key] => new JSONNode((_token as JObject)?[key]);
        public string Value => _token == null || _token.Type == JTokenType.Null ? null : _token.Type == JTokenType.String ? (string)_token : _token.ToString();

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            if (_token is JObject obj)
                foreach (var p in obj.Properties()) yield return new KeyValuePair<string, JSONNode>(p.Name, new JSONNode(p.Value));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class JSON
    {
        public static JSONNode Parse(string json) => new JSONNode(JToken.Parse(json));
    }
}
