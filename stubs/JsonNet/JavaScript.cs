// Stand-in: the old Json.NET API (JavaScriptArray, JavaScriptObject, JavaScriptConvert) that the
// library calls. No served Newtonsoft.Json has it, so it hands on to Newtonsoft.Json 13 and turns
// JSON objects, arrays and integers into JavaScriptObject, JavaScriptArray and Int64.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json
{
    public class JavaScriptArray : List<object>
    {
    }

    public class JavaScriptObject : Dictionary<string, object>
    {
    }

    public static class JavaScriptConvert
    {
        public static object DeserializeObject(string value)
        {
            // Dates stay strings, as the old API left them.
            var reader = new JsonTextReader(new StringReader(value)) { DateParseHandling = DateParseHandling.None };
            return Convert(JToken.ReadFrom(reader));
        }

        private static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var o = new JavaScriptObject();
                    foreach (var p in (JObject)token)
                        o[p.Key] = Convert(p.Value);
                    return o;
                case JTokenType.Array:
                    var a = new JavaScriptArray();
                    a.AddRange(token.Select(Convert));
                    return a;
                case JTokenType.Integer:
                    return token.Value<long>();
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
