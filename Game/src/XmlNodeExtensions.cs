/*
 * Reads a node's attributes by name: a missing attribute reads as null for strings, and numbers
 * are parsed with the invariant culture, so "1.5" reads the same under any locale.
 */
using System.Globalization;
using System.Xml;

/// <summary>
/// Reads a balance row's attributes.
/// </summary>
public static class XmlNodeExtensions
{
    public static string GetStr(this XmlNode node, string attributeName)
    {
        XmlAttribute attribute = node.Attributes[attributeName];
        return attribute != null ? attribute.Value : null;
    }

    public static int GetInt(this XmlNode node, string attributeName)
    {
        // A missing attribute reaches int.Parse as null, which throws ArgumentNullException, and
        // float.Parse below does the same.
        return int.Parse(node.GetStr(attributeName), CultureInfo.InvariantCulture);
    }

    public static float GetFloat(this XmlNode node, string attributeName)
    {
        return float.Parse(node.GetStr(attributeName), CultureInfo.InvariantCulture);
    }
}
