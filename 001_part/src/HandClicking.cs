using System;
using UnityEngine;

/// <summary>
/// The tutorial's pointing hand.
/// </summary>
public class HandClicking : SingletonMonoBehaviour<HandClicking>
{
    public void Show(Vector3 position, bool animate = true)
    {
        throw new NotImplementedException();
    }

    public void Hide()
    {
        throw new NotImplementedException();
    }
}
