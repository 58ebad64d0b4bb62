using System;
using UnityEngine;

/// <summary>
/// Sets the drawing order of an object's renderers.
/// </summary>
public class Sorter : MonoBehaviour
{
    public int GetCurrentOrder()
    {
        throw new NotImplementedException();
    }

    public void SetOrder(int order)
    {
        throw new NotImplementedException();
    }
}
