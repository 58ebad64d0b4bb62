/// <summary>
/// A card's rarity in the balance data.
/// </summary>
public enum CardRarity
{
    Common,
    Rare,
    Epic,
    Mythical
}
