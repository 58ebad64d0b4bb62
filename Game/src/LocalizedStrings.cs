using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// The texts of the current language, looked up by key.
/// The tables ship in data/strings beside the program, one file a language, named as its SystemLanguage (English.xml …);
/// the Cache's language picks the table, English when that language has none.
/// </summary>
public class LocalizedStrings : SingletonMonoBehaviour<LocalizedStrings>
{
    readonly Dictionary<SystemLanguage, Dictionary<string, string>> tables = new Dictionary<SystemLanguage, Dictionary<string, string>>();

    public static string DataFolder
    {
        get { return Path.Combine(AppContext.BaseDirectory, "data", "strings"); }
    }

    protected override void Awake()
    {
        base.Awake();
        Load(DataFolder);
    }

    public void Load(string folder)
    {
        tables.Clear();
        if (!Directory.Exists(folder))
        {
            Debug.LogError("Localized strings not found: " + folder);
            return;
        }
        foreach (string file in Directory.GetFiles(folder, "*.xml"))
        {
            SystemLanguage language;
            if (!Enum.TryParse(Path.GetFileNameWithoutExtension(file), out language))
            {
                continue;
            }
            XmlDocument document = new XmlDocument();
            document.Load(file);
            Dictionary<string, string> table = new Dictionary<string, string>();
            foreach (XmlNode row in document.DocumentElement.SelectNodes("row"))
            {
                table[row.GetStr("key")] = row.InnerText;
            }
            tables[language] = table;
        }
    }

    /// <summary>
    /// The language whose table the texts come from.
    /// </summary>
    public SystemLanguage Language
    {
        get
        {
            Cache cache = SingletonMonoBehaviour<Cache>.Instance;
            if (cache != null && tables.ContainsKey(cache.Language))
            {
                return cache.Language;
            }
            return SystemLanguage.English;
        }
    }

    /// <summary>
    /// A key that the table lacks comes back as itself.
    /// </summary>
    public string GetLocalizedString(string key)
    {
        Dictionary<string, string> table;
        string text;
        if (key != null && tables.TryGetValue(Language, out table) && table.TryGetValue(key, out text))
        {
            return text;
        }
        Debug.LogWarning(string.Format("No {0} text for key '{1}'", Language, key));
        return key;
    }
}
