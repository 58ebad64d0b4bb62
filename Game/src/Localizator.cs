using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets its object's text from the localized string of key, formatted with the given arguments.
/// Localize() without arguments keeps the last ones, so a language switch re-localizes formatted texts too.
/// </summary>
public class Localizator : MonoBehaviour
{
    public string key;

    object[] args = new object[0];

    void Start()
    {
        if (!string.IsNullOrEmpty(key) && LocalizedStrings.Instance != null)
        {
            Localize();
        }
    }

    public void Localize(params object[] args)
    {
        if (args != null && args.Length > 0)
        {
            this.args = args;
        }
        if (string.IsNullOrEmpty(key))
        {
            Debug.LogWarning("Localizator without key on " + name);
            return;
        }

        string text = LocalizedStrings.Instance != null ? LocalizedStrings.Instance.GetLocalizedString(key) : key;
        if (this.args.Length > 0)
        {
            try
            {
                text = string.Format(text, this.args);
            }
            catch (FormatException)
            {
                Debug.LogWarning(string.Format("Text of key '{0}' doesn't take {1} values", key, this.args.Length));
            }
        }

        Text label = GetComponent<Text>();
        if (label != null)
        {
            label.text = text;
        }
        else
        {
            Debug.LogWarning("Localizator without Text on " + name);
        }
    }
}
