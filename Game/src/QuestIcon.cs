/*
 * Fills a quest icon from the Balance quest tables: its sprite, a localized name and description,
 * and either a progress count or a completed mark. Negative quest types come from the tutorial
 * table, and all others come from the regular quest table.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

public class QuestIcon : OfferIcon {
    public Image            Icon; 
    public Text             questName,
                            questDescription,
                            questProgress;
    public GameObject       questComplete;

    /// <summary>
    /// Template ids that Init checks to choose which localized term fills the name and description.
    /// </summary>
    const int               USE_CARD_TEMPLATE_ID                = 1;
    const int               DEAL_DAMAGE_USING_CARD_EASY         = 14;
    const int               DEAL_DAMAGE_USING_CARD              = 3;
    const int               USE_TARGET_TEMPLATE_ID              = 9;

    public void             Init(int questType, int currentValue, int neededValue) {
        string request = string.Format("row[@id={0}]", questType);
        XmlNode questXmlNode;
        int parameterId = 0;
        int templateId = 0;

        if (questType < 0) {
            questXmlNode = Balance.Instance.Docs["TutorialQuests"].SelectSingleNode(request);
            // Tutorial quests use the type itself as both parameter and template, so type -2 gives
            // the key "quest_name_-2".
            parameterId = questType;
            templateId = questType;
        } else {
            questXmlNode = Balance.Instance.Docs["Quests"].SelectSingleNode(request);
            parameterId = questXmlNode.GetInt("parameter_id");
            templateId = questXmlNode.GetInt("template_id");
        }

        SpriteCollection collection = Loader.Instance.GetObject<SpriteCollection> ("QuestIcon_SpriteCollection");
        // Falls back to the default sprite when no sprite exists for this type.
        if (collection.GetSprite("QuestIcon_" + questType) != null) {
            Icon.sprite = collection.GetSprite("QuestIcon_" + questType);
        } else {
            Icon.sprite = collection.GetSprite ("QuestIcon_default");
        }

        string typeName = string.Empty;
        // Card templates take a cell type title, the target template takes a target title, and any
        // other template passes an empty string.
        if (templateId == USE_CARD_TEMPLATE_ID || templateId == DEAL_DAMAGE_USING_CARD || templateId == DEAL_DAMAGE_USING_CARD_EASY) {
            typeName = LocalizedStrings.Instance.GetLocalizedString("CellType_title_" + parameterId);
        } else if (templateId == USE_TARGET_TEMPLATE_ID) {
            typeName = LocalizedStrings.Instance.GetLocalizedString("target_" + parameterId);
        }

        questName.GetComponent<Localizator>().key = "quest_name_" + templateId;
        questName.GetComponent<Localizator>().Localize(neededValue, typeName);
        questDescription.GetComponent<Localizator>().key = "quest_description_" + templateId;
        questDescription.GetComponent<Localizator>().Localize(neededValue, typeName);

        // Shows "current/needed" below the target and the completed mark otherwise, matching the
        // check QuestElement makes.
        if (currentValue < neededValue) {
            questComplete.SetActive(false);
            questProgress.gameObject.SetActive(true);
            questProgress.text = currentValue + "/" + neededValue;
        } else {
            questComplete.SetActive(true);
            questProgress.gameObject.SetActive(false);
        }
    }
}
