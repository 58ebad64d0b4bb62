using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One offer of a special sale in SpecialOfferWindow: its title, its items, its price and a buy button that
/// buys the offer's package through the shop page's Purchaser. An offer that can't be bought again keeps its
/// button locked.
/// </summary>
public class SpecialOffer : MonoBehaviour
{
    public SpecialOfferWindow.SaleOffer offer;
    public Text priceText;
    public Text titleText;
    public Text itemsText;
    public Button buyButton;

    int index;

    public void Init(SpecialOfferWindow.SaleOffer offer, int index)
    {
        this.offer = offer;
        this.index = index;
        gameObject.name = "SpecialOffer_" + index;
        gameObject.SetActive(true);

        titleText.text = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString(offer.locale_key);
        itemsText.text = string.Join(", ", (offer.items ?? new List<SpecialOfferWindow.SpecialItem>()).Select(ItemText));
        buyButton.interactable = offer.Available();
    }

    static string ItemText(SpecialOfferWindow.SpecialItem item)
    {
        LocalizedStrings strings = SingletonMonoBehaviour<LocalizedStrings>.Instance;
        int amount = item.amount ?? 1;
        switch (item.type)
        {
            case "money":
                return string.Format(strings.GetLocalizedString("sale_item_money"), amount, strings.GetLocalizedString("currency_" + item.currency_id));
            case "card":
                return string.Format(strings.GetLocalizedString("sale_item_card"), amount, item.value);
            default:
                return string.Format(strings.GetLocalizedString("sale_item_chest"), amount, item.chest_type);
        }
    }

    /// <summary>
    /// The buy button: buys the offer's package as a sale; on success the player's new state is applied and the
    /// offer shows whether it can still be bought.
    /// </summary>
    public void Buy()
    {
        Purchaser purchaser = SingletonMonoBehaviour<Pages>.Instance.GetPage<ShopPage>().purchaser;
        purchaser.BuyConsumable(index.ToString(), offer.package_id, (product, response) =>
        {
            purchaser.DefaultOnSuccess(response);
            List<SpecialOfferWindow.SpecialSale> sales = SingletonMonoBehaviour<Player>.Instance.sales;
            if (sales.Count > 0 && index < sales[0].sales_group.Count)
            {
                Init(sales[0].sales_group[index], index);
            }
        }, ShopPage.OnPurchaseFailed, Purchaser.PurchaseType.Sale);
    }

    public void BlockBuyButton(bool block)
    {
        buyButton.interactable = !block && offer != null && offer.Available();
    }

    /// <summary>
    /// Empties the view for its next offer and hides it.
    /// </summary>
    public void Clear()
    {
        titleText.text = "";
        itemsText.text = "";
        priceText.text = "";
        gameObject.SetActive(false);
    }
}
