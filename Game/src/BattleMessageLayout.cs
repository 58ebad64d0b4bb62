using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The parts that the battle's message kinds hold, as their prefabs would: a "Health" message is laid out by a
/// Formatter with its Luck, Rage and BuffIcon marks; a "Buff" message by a Formatter with Luck, Rage, its Buff icon and
/// HealthChanges; a "UseItem" message has its UseItemMessage parts (the second line and the buff row). Marks start hidden.
/// </summary>
public static class BattleMessageLayout
{
    public static void Build(GameObject message, string kind)
    {
        switch (kind)
        {
            case "Health":
                var formatter = message.AddComponent<Formatter>();
                Mark(formatter, "Luck", "lucky");
                Mark(formatter, "Rage", "rage");
                Mark(formatter, "BuffIcon", null).AddComponent<Image>();
                break;
            case "Buff":
                BuffRow(message.AddComponent<Formatter>());
                break;
            case "UseItem":
                var useItem = message.AddComponent<UseItemMessage>();
                useItem.verticalFormatter = message.AddComponent<Formatter>();
                useItem.verticalFormatter.vertical = true;
                useItem.additionalText = Mark(useItem, "AdditionalText", string.Empty).GetComponent<Text>();
                useItem.additionalText.gameObject.SetActive(true);
                var row = new GameObject("BuffRow");
                row.transform.SetParent(message.transform, false);
                useItem.buffFormatter = row.AddComponent<Formatter>();
                BuffRow(useItem.buffFormatter);
                break;
        }
    }

    static void BuffRow(Formatter formatter)
    {
        Mark(formatter, "Luck", "lucky");
        Mark(formatter, "Rage", "rage");
        var buff = Mark(formatter, "Buff", null);
        buff.AddComponent<BuffIcon>();
        buff.SetActive(true);
        Mark(formatter, "HealthChanges", string.Empty);
    }

    static GameObject Mark(Component owner, string name, string text)
    {
        var go = new GameObject(name);
        go.transform.SetParent(owner.transform, false);
        if (text != null) go.AddComponent<Text>().text = text;
        go.SetActive(false);
        return go;
    }
}
