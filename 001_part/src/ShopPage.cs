using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopPage : MonoBehaviour, IPage
{
    /// <summary>
    /// Localized price of each store package, by package id.
    /// </summary>
    public Dictionary<string, string> productByBundle = new Dictionary<string, string>();

    public Transform scalableBack;

    public void Init()
    {
        productByBundle.Clear();
    }

    public Transform GetScalableBack()
    {
        return scalableBack;
    }

    public void UpdatePage()
    {
        throw new NotImplementedException();
    }
}
