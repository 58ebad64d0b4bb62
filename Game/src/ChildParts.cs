using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the child objects that a prefab would have held when a reference was left empty, so a battle object
/// made in code (a cell, a HUD, a pooled effect) still has the parts that it shows and moves.
/// </summary>
public static class ChildParts
{
    public static T Ensure<T>(Component owner, ref T part, string name) where T : Component
    {
        if (part == null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            part = go.AddComponent<T>();
        }
        return part;
    }

    public static GameObject Ensure(Component owner, ref GameObject part, string name)
    {
        if (part == null)
        {
            part = new GameObject(name);
            part.transform.SetParent(owner.transform, false);
        }
        return part;
    }

    /// <summary>
    /// The Text on part, added when the object lacks one.
    /// </summary>
    public static Text TextOf(GameObject part)
    {
        var text = part.GetComponent<Text>();
        return text != null ? text : part.AddComponent<Text>();
    }

    /// <summary>
    /// The localized text for key, or fallback when the strings lack the key.
    /// </summary>
    public static string Localize(string key, string fallback)
    {
        var strings = SingletonMonoBehaviour<LocalizedStrings>.Instance;
        var text = strings != null ? strings.GetLocalizedString(key) : null;
        return string.IsNullOrEmpty(text) || text == key ? fallback : text;
    }
}
