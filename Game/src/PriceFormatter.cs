using UnityEngine.UI;

/// <summary>
/// A Formatter laid out around a price or time text.
/// </summary>
public class PriceFormatter : Formatter
{
    public Text priceText;
}
