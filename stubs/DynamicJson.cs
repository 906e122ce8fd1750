// Stand-in for the DynamicJson library (namespace Codeplex.Data), which no package registry serves here.
// Only the member the program calls is given; the parsing itself is handed on to Newtonsoft.Json, whose
// JSON objects already index by name, convert to int, bool, double and string, and enumerate as dynamic.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Codeplex.Data
{
    public class DynamicJson
    {
        // JSONテキストを解析し、dynamicとして扱える値を返す
        public static dynamic Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }
    }
}
