using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// The game's balance data: the XML documents by name (each value is a root element whose children are rows) and the values read from them.
/// The documents ship in data/balance beside the program, one file a document, named as the document.
/// </summary>
public class Balance : SingletonMonoBehaviour<Balance>
{
    public Dictionary<string, XmlNode> Docs = new Dictionary<string, XmlNode>();
    public int rageMaxValue;

    public bool IsFieldStatic { get; set; }

    public bool IsTutorialActive { get; set; }

    public static string DataFolder
    {
        get { return Path.Combine(AppContext.BaseDirectory, "data", "balance"); }
    }

    protected override void Awake()
    {
        base.Awake();
        Load(DataFolder);
    }

    /// <summary>
    /// Reads every document of the folder, then the settings that the game keeps as fields.
    /// </summary>
    public void Load(string folder)
    {
        Docs.Clear();
        if (!Directory.Exists(folder))
        {
            Debug.LogError("Balance data not found: " + folder);
            return;
        }
        foreach (string file in Directory.GetFiles(folder, "*.xml"))
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            Docs[Path.GetFileNameWithoutExtension(file)] = document.DocumentElement;
        }
        rageMaxValue = (int)GetSetting("rage_max_value", 3f);
        IsFieldStatic = GetSetting("is_field_static", 0f) != 0f;
        IsTutorialActive = GetSetting("is_tutorial_active", 0f) != 0f;
    }

    /// <summary>
    /// The value attribute of the row whose key attribute equals keyValue; defaultValue when the document, row or attribute is missing or not a number.
    /// </summary>
    public float GetFloat(string docName, string keyAttribute, string keyValue, string valueAttribute, float defaultValue)
    {
        XmlNode row = FindRow(docName, string.Format("row[@{0}='{1}']", keyAttribute, keyValue));
        string value = row != null ? row.GetStr(valueAttribute) : null;
        float result;
        if (value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
        {
            return result;
        }
        return defaultValue;
    }

    public int GetCardDuration(int cardId, int level)
    {
        return GetCardLevelValue(cardId, level, "duration");
    }

    public int GetCardExtraDuration(int cardId, int level)
    {
        return GetCardLevelValue(cardId, level, "extra_duration");
    }

    /// <summary>
    /// Common for a card that the Cards document doesn't name.
    /// </summary>
    public CardRarity GetCardRarity(int cardId)
    {
        XmlNode row = FindRow("Cards", string.Format("row[@id={0}]", cardId));
        CardRarity rarity;
        if (row != null && Enum.TryParse(row.GetStr("rarity"), out rarity))
        {
            return rarity;
        }
        return CardRarity.Common;
    }

    public int GetDefaultFaceId()
    {
        return (int)GetSetting("default_face_id", 1f);
    }

    public string GetDefaultNickname()
    {
        XmlNode row = FindRow("GameSettings", "row[@key='default_nickname']");
        return row != null ? row.GetStr("value") : string.Empty;
    }

    /// <summary>
    /// True with the probability that the tutorial_bot_improvised_answer_probability setting gives.
    /// </summary>
    public bool RandomlyCheckIfTutorialBotImprovisedAnswerNeeded()
    {
        float probability = GetSetting("tutorial_bot_improvised_answer_probability", 0f);
        return UnityEngine.Random.Range(0f, 1f) < probability;
    }

    /// <summary>
    /// The store ids of the platform's offers, in document order.
    /// </summary>
    public List<string> GetShopOffers(string platform)
    {
        List<string> offers = new List<string>();
        XmlNode doc;
        if (Docs.TryGetValue("ShopOffers", out doc))
        {
            foreach (XmlNode row in doc.SelectNodes(string.Format("row[@platform='{0}']", platform)))
            {
                offers.Add(row.GetStr("id"));
            }
        }
        return offers;
    }

    public string GetFollowVk()
    {
        return GetLink("follow_vk");
    }

    public string GetFollowFb()
    {
        return GetLink("follow_fb");
    }

    float GetSetting(string key, float defaultValue)
    {
        return GetFloat("GameSettings", "key", key, "value", defaultValue);
    }

    string GetLink(string key)
    {
        XmlNode row = FindRow("Links", string.Format("row[@key='{0}']", key));
        return row != null ? row.GetStr("value") : string.Empty;
    }

    XmlNode FindRow(string docName, string xPath)
    {
        XmlNode doc;
        return Docs.TryGetValue(docName, out doc) ? doc.SelectSingleNode(xPath) : null;
    }

    /// <summary>
    /// A level without its own subrow takes the nearest lower level's; 0 when the card has none.
    /// </summary>
    int GetCardLevelValue(int cardId, int level, string attribute)
    {
        XmlNode row = FindRow("Cards", string.Format("row[@id={0}]", cardId));
        if (row == null)
        {
            return 0;
        }
        XmlNode best = null;
        int bestLevel = int.MinValue;
        foreach (XmlNode subrow in row.SelectNodes("subrow"))
        {
            int subrowLevel = subrow.GetInt("level");
            if (subrowLevel <= level && subrowLevel > bestLevel)
            {
                best = subrow;
                bestLevel = subrowLevel;
            }
        }
        return best != null ? best.GetInt(attribute) : 0;
    }
}
