using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// The main menu's shop page: the gem offers with their store prices and the player's gems. Init sets up the
/// Purchaser with the store's products; the products that no sale offers are the shop's gem offers.
/// </summary>
public class ShopPage : MonoBehaviour, IPage
{
    const int GemsCurrency = 2;

    /// <summary>
    /// Localized price of each store package, by package id.
    /// </summary>
    public Dictionary<string, string> productByBundle = new Dictionary<string, string>();

    public Transform scalableBack;
    public Purchaser purchaser;
    public GameObject gemOfferPrefab;
    public GridBuilder gemOffersGrid;
    public Text gemsText;

    public readonly List<Product> gemOffers = new List<Product>();
    readonly List<GameObject> gemOfferViews = new List<GameObject>();
    bool shopBlocked;

    public void Init()
    {
        productByBundle.Clear();
        if (purchaser == null)
        {
            purchaser = gameObject.AddComponent<Purchaser>();
        }
        purchaser.Init(OnStoreInitialized, BlockShop);
        UpdatePage();
    }

    public Transform GetScalableBack()
    {
        return scalableBack;
    }

    /// <summary>
    /// Takes each product's price and shows one offer, with its buy button, for each gem product.
    /// </summary>
    void OnStoreInitialized(ProductCollection products)
    {
        List<string> salePackages = SingletonMonoBehaviour<Player>.Instance.sales
            .SelectMany(s => s.sales_group).Select(o => o.package_id).ToList();
        foreach (Product product in products.all)
        {
            productByBundle[product.definition.storeSpecificId] = product.metadata.localizedPriceString;
            if (!salePackages.Contains(product.definition.storeSpecificId))
            {
                GameObject view = Instantiate(gemOfferPrefab);
                view.name = "GemOffer_" + gemOffers.Count;
                view.transform.SetParent(gemOffersGrid.transform, false);
                gemOffers.Add(product);
                gemOfferViews.Add(view);
            }
        }
        gemOffersGrid.Build();
        UpdatePage();

        SpecialOfferWindow offerWindow = SingletonMonoBehaviour<WindowManager>.Instance.GetWindow<SpecialOfferWindow>();
        if (offerWindow != null && offerWindow.inited)
        {
            offerWindow.SetPrices();
        }
    }

    /// <summary>
    /// Locks the buy buttons of the shop and of the special offers while a purchase runs, and unlocks them after.
    /// </summary>
    void BlockShop(bool block)
    {
        shopBlocked = block;
        foreach (GameObject view in gemOfferViews)
        {
            view.GetComponent<Button>().interactable = !block;
        }
        SpecialOfferWindow offerWindow = SingletonMonoBehaviour<WindowManager>.Instance.GetWindow<SpecialOfferWindow>();
        if (offerWindow != null)
        {
            offerWindow.BlockBuyButtons(block);
        }
    }

    /// <summary>
    /// Shows the player's gems and each gem offer with its price again.
    /// </summary>
    public void UpdatePage()
    {
        Player.Money gems = SingletonMonoBehaviour<Player>.Instance.state.moneys.Find(m => m.currency_id == GemsCurrency);
        gemsText.text = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("currency_" + GemsCurrency) + ": " + (gems != null ? gems.value : 0);
        for (int i = 0; i < gemOffers.Count; i++)
        {
            gemOfferViews[i].GetComponent<Text>().text = gemOffers[i].metadata.localizedTitle + " " + productByBundle[gemOffers[i].definition.storeSpecificId];
            gemOfferViews[i].GetComponent<Button>().interactable = !shopBlocked;
        }
    }

    /// <summary>
    /// A gem offer's buy button.
    /// </summary>
    public void BuyGems(int index)
    {
        purchaser.BuyConsumable(gemOffers[index].definition.id, gemOffers[index].definition.storeSpecificId, null, OnPurchaseFailed, Purchaser.PurchaseType.Gems);
    }

    /// <summary>
    /// A purchase that the store refused or that the server didn't credit: the player is told.
    /// </summary>
    public static void OnPurchaseFailed()
    {
        string text = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("purchase_failed");
        SingletonMonoBehaviour<MessagePool>.Instance.GetMessage("System", text, "Show", true);
    }
}
