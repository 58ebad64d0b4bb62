using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The game's balance data: the XML documents by name (each value is a root element whose children are rows) and the values read from them.
/// </summary>
public class Balance : SingletonMonoBehaviour<Balance>
{
    public Dictionary<string, XmlNode> Docs = new Dictionary<string, XmlNode>();
    public int rageMaxValue;

    public bool IsFieldStatic { get; set; }

    public bool IsTutorialActive { get; set; }

    public float GetFloat(string docName, string keyAttribute, string keyValue, string valueAttribute, float defaultValue)
    {
        throw new NotImplementedException();
    }

    public int GetCardDuration(int cardId, int level)
    {
        throw new NotImplementedException();
    }

    public int GetCardExtraDuration(int cardId, int level)
    {
        throw new NotImplementedException();
    }

    public CardRarity GetCardRarity(int cardId)
    {
        throw new NotImplementedException();
    }

    public int GetDefaultFaceId()
    {
        throw new NotImplementedException();
    }

    public string GetDefaultNickname()
    {
        throw new NotImplementedException();
    }

    public bool RandomlyCheckIfTutorialBotImprovisedAnswerNeeded()
    {
        throw new NotImplementedException();
    }

    public List<string> GetShopOffers(string platform)
    {
        throw new NotImplementedException();
    }

    public string GetFollowVk()
    {
        throw new NotImplementedException();
    }

    public string GetFollowFb()
    {
        throw new NotImplementedException();
    }
}
