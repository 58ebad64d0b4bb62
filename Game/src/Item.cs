using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card item lying on a field cell. Its label shows the card (or that it lies face down), the card a mirror copies
/// and the red light that marks a card both decks hold.
/// </summary>
public class Item : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public SpriteRenderer additionalSpriteRenderer;
    public Text label;
    public GameObject redLight;

    BattleItem id;
    bool hidden;
    int additionalValue;

    public BattleItem Id
    {
        get { return id; }
        set { id = value; Refresh(); }
    }

    /// <summary>
    /// True while the item lies face down (a generated item not yet shown).
    /// </summary>
    public bool Hidden
    {
        get { return hidden; }
        set { hidden = value; Refresh(); }
    }

    void Awake()
    {
        ChildParts.Ensure(this, ref spriteRenderer, "Sprite");
        ChildParts.Ensure(this, ref additionalSpriteRenderer, "AdditionalSprite");
        ChildParts.Ensure(this, ref label, "Label");
        ChildParts.Ensure(this, ref redLight, "RedLight");
        ChildParts.TextOf(redLight).text = "in both decks";
        redLight.SetActive(false);
        Refresh();
    }

    /// <summary>
    /// A mirror shows the id of the card it copies; 0 clears it.
    /// </summary>
    public void SetAdditionalValue(int value)
    {
        additionalValue = value;
        Refresh();
    }

    public void PlayRedLightAnimation()
    {
        Awake();
        redLight.SetActive(true);
    }

    public void HideRedLightAnimation()
    {
        Awake();
        redLight.SetActive(false);
    }

    void Refresh()
    {
        name = "Item_" + (hidden ? "hidden" : id.ToString());
        if (label == null) return;
        label.text = hidden ? "card (face down)" : additionalValue != 0 ? string.Format("{0} ({1})", id, (BattleItem)additionalValue) : id.ToString();
    }
}
