using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The small HUD that follows a person on the field: its health, the cell it stands on and its buff icons.
/// </summary>
public class CompactHUD : MonoBehaviour
{
    public Text healthText;
    public Text cellText;
    public BuffIcon buffIconPrefab;

    readonly Dictionary<BattleItem, BuffIcon> buffIcons = new Dictionary<BattleItem, BuffIcon>();

    void Awake()
    {
        ChildParts.Ensure(this, ref healthText, "Health");
        ChildParts.Ensure(this, ref cellText, "Cell");
    }

    /// <summary>
    /// Names the cell the person stands on.
    /// </summary>
    internal void SetCell(string cellName)
    {
        Awake();
        cellText.text = "on " + cellName;
    }

    public void SetHealth(int health, int maxHealth)
    {
        Awake();
        healthText.text = string.Format("Health {0}/{1}", health, maxHealth);
    }

    /// <summary>
    /// The icon of the buff, or null when the person has no such buff.
    /// </summary>
    public BuffIcon GetBuffIcon(BattleItem id)
    {
        BuffIcon icon;
        return buffIcons.TryGetValue(id, out icon) ? icon : null;
    }

    internal void AddBuffIcon(BattleItem id, int duration, int power, Luck luck)
    {
        buffIcons[id] = NewBuffIcon(this, buffIconPrefab, buffIcons, id, duration, power, luck);
    }

    internal void RemoveBuffIcon(BattleItem id)
    {
        BuffIcon icon;
        if (buffIcons.TryGetValue(id, out icon))
        {
            buffIcons.Remove(id);
            if (icon != null) Destroy(icon.gameObject);
        }
    }

    /// <summary>
    /// A buff icon made under owner (from prefab when there is one), replacing the one the buff had.
    /// </summary>
    internal static BuffIcon NewBuffIcon(Component owner, BuffIcon prefab, Dictionary<BattleItem, BuffIcon> icons, BattleItem id, int duration, int power, Luck luck)
    {
        BuffIcon old;
        if (icons.TryGetValue(id, out old) && old != null) Destroy(old.gameObject);
        var icon = prefab != null ? Instantiate(prefab) : new GameObject().AddComponent<BuffIcon>();
        icon.name = "Buff_" + id;
        icon.gameObject.SetActive(true);
        icon.transform.SetParent(owner.transform, false);
        icon.SetParameters(duration, power, id, luck);
        icon.SetSprite(id);
        return icon;
    }
}
