using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One offer of a special sale in SpecialOfferWindow.
/// </summary>
public class SpecialOffer : MonoBehaviour
{
    public SpecialOfferWindow.SaleOffer offer;
    public Text priceText;

    public void Init(SpecialOfferWindow.SaleOffer offer, int index)
    {
        throw new NotImplementedException();
    }

    public void BlockBuyButton(bool block)
    {
        throw new NotImplementedException();
    }

    public void Clear()
    {
        throw new NotImplementedException();
    }
}
