using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopPage : MonoBehaviour, IPage
{
    /// <summary>
    /// Localized price of each store package, by package id.
    /// </summary>
    public Dictionary<string, string> productByBundle = new Dictionary<string, string>();

    public void Init()
    {
        throw new NotImplementedException();
    }

    public Transform GetScalableBack()
    {
        throw new NotImplementedException();
    }

    public void UpdatePage()
    {
        throw new NotImplementedException();
    }
}
