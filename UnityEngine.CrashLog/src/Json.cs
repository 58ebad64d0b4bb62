using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.CrashLog
{
    /// <summary>
    /// JSON for the crash reporter: objects read back as Dictionary&lt;string, object&gt;, arrays as
    /// List&lt;object&gt;, and values as string, long, double, bool or null.
    /// </summary>
    internal static class Json
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static object Deserialize(string json)
        {
            return Plain(JToken.Parse(json));
        }

        static object Plain(JToken token)
        {
            if (token is JObject)
                return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
            if (token is JArray)
                return token.Select(Plain).ToList();
            return ((JValue)token).Value;
        }
    }
}
