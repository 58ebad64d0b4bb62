using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One card of a deck in the battle menu: the card with its level, the card a mirror copies, and whether its damage
/// is raised by a full rage bar.
/// </summary>
public class CardIcon : MonoBehaviour
{
    public BattleItem id;
    public int level;
    public Text label;

    BattleItem additionalId;
    int rageCoeff;

    void Awake()
    {
        ChildParts.Ensure(this, ref label, "Label");
    }

    internal void Init(BattleItem id, int level)
    {
        this.id = id;
        this.level = level;
        name = "Card_" + id;
        Refresh();
    }

    public void SetAdditionalItemId(BattleItem additionalId)
    {
        this.additionalId = additionalId;
        Refresh();
    }

    public void SetNormalDamage()
    {
        rageCoeff = 0;
        Refresh();
    }

    public void SetRageDamage(int rageCoeff)
    {
        this.rageCoeff = rageCoeff;
        Refresh();
    }

    void Refresh()
    {
        Awake();
        var text = string.Format("{0} L{1}", id, level);
        if (additionalId != BattleItem.UNDEFINED) text += string.Format(" (copies {0})", additionalId);
        if (rageCoeff > 0) text += string.Format(" rage x{0}", rageCoeff);
        label.text = text;
    }
}
