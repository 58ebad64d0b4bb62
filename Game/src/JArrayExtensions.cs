using Newtonsoft.Json.Linq;

/// <summary>
/// Public access to removing an item from a JArray (Newtonsoft's own RemoveItem is internal).
/// </summary>
public static class JArrayExtensions
{
    public static bool RemoveItem(this JArray array, JToken item)
    {
        return array.Remove(item);
    }
}
