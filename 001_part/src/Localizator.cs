using System;
using UnityEngine;

/// <summary>
/// Sets its object's text from the localized string of key, formatted with the given arguments.
/// </summary>
public class Localizator : MonoBehaviour
{
    public string key;

    public void Localize(params object[] args)
    {
        throw new NotImplementedException();
    }
}
