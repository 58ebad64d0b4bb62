/*
 * Wraps one JObject. Create parses text into it, the getters read a key as a string, a nested
 * Config or a list of IConfigSerializable items, the setters write keys back, and ToJson prints it
 * compact. A missing or null key never throws: the getters fall back to null or to empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A JSON object read and written by key, as the verification requests and responses use it.
/// </summary>
public class Config
{
    readonly JObject json;

    public Config()
    {
        json = new JObject();
    }

    public Config(Hashtable values)
    {
        json = JObject.FromObject(values);
    }

    /// <summary>
    /// Keeps the given object itself, so a nested Config from GetParameterAsConfig writes into its
    /// parent's JSON.
    /// </summary>
    Config(JObject json)
    {
        this.json = json;
    }

    public static Config Create(string json)
    {
        // Dates are left unparsed, so date-like strings read back exactly as written.
        using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
        {
            return new Config(JObject.Load(reader));
        }
    }

    public string GetParameterAsString(string key)
    {
        JToken token = json[key];
        if (token == null || token.Type == JTokenType.Null)
        {
            return null;
        }
        // Scalars convert with the invariant culture (1.5 gives "1.5" in any locale); arrays and
        // objects come back as compact JSON.
        return token is JValue value ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None);
    }

    public Config GetParameterAsConfig(string key)
    {
        return json[key] is JObject obj ? new Config(obj) : new Config();
    }

    public List<T> GetParameterAsList<T>(string key) where T : IConfigSerializable<T>, new()
    {
        var list = new List<T>();
        if (json[key] is JArray array)
        {
            foreach (JToken item in array)
            {
                list.Add(new T().Deserialize(item is JObject obj ? new Config(obj) : new Config()));
            }
        }
        return list;
    }

    public string ToJson()
    {
        return json.ToString(Formatting.None);
    }

    public void SetParameterAsString(string key, string value)
    {
        json[key] = value;
    }

    public void SetParameterAsConfig(string key, Config value)
    {
        json[key] = value == null ? JValue.CreateNull() : value.json;
    }
}
