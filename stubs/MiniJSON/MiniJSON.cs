// Stand-in for the classic MiniJSON helper (jsonDecode) and its getString extension, handed on to
// System.Text.Json through Prime31.Json: objects decode to Dictionary<string,object>.
using System.Collections.Generic;
using System.Globalization;

public class MiniJSON
{
    public static object jsonDecode(string json)
    {
        return Prime31.Json.decode(json);
    }
}

public static class MiniJsonExtensions
{
    /// <summary>The value under key as a string, or def when the key is missing or null.</summary>
    public static string getString(this Dictionary<string, object> dict, string key, string def)
    {
        object value;
        if (dict != null && key != null && dict.TryGetValue(key, out value) && value != null)
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        return def;
    }
}
