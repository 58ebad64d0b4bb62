using System.Linq;
using UnityEngine.UI;

/// <summary>
/// The main menu's top bar and menu buttons.
/// </summary>
public class MetaGameUI : SingletonMonoBehaviour<MetaGameUI>
{
    public Text moneyText;

    void Start()
    {
        UpdateMenu();
    }

    /// <summary>
    /// The top bar shows the player's moneys.
    /// </summary>
    public void UpdateMenu()
    {
        moneyText.text = "Money: " + string.Join(", ", SingletonMonoBehaviour<Player>.Instance.state.moneys.Select(m => "currency " + m.currency_id + " = " + m.value));
    }

    /// <summary>
    /// The sale button: opens the special offer window on the player's sale.
    /// </summary>
    public void OnSaleButton()
    {
        SingletonMonoBehaviour<WindowManager>.Instance.Open<SpecialOfferWindow>().Init();
    }
}
