// Stand-in for the outside MiniJSON helper that the launcher uses bare (global namespace).
// Written here from its callers; the parsing and writing are handed on to Newtonsoft.Json.
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MiniJSON
{
    private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

    /// <summary>
    /// Objects become Hashtable, arrays ArrayList, the rest their plain values; null for text that is not JSON.
    /// </summary>
    public static object JsonDecode(string json)
    {
        try
        {
            return ToPlain(JsonConvert.DeserializeObject<JToken>(json, Settings));
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string JsonEncode(object json)
    {
        return JsonConvert.SerializeObject(json);
    }

    private static object ToPlain(JToken token)
    {
        if (token is JObject obj)
        {
            Hashtable table = new Hashtable();
            foreach (JProperty property in obj.Properties())
            {
                table[property.Name] = ToPlain(property.Value);
            }
            return table;
        }
        if (token is JArray array)
        {
            ArrayList list = new ArrayList();
            foreach (JToken item in array)
            {
                list.Add(ToPlain(item));
            }
            return list;
        }
        return (token as JValue)?.Value;
    }
}
