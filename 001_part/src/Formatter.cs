using System;
using UnityEngine;

/// <summary>
/// Lays out its named child objects.
/// </summary>
public class Formatter : MonoBehaviour
{
    public void Format()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns null when the layout has no object of that name.
    /// </summary>
    public GameObject GetGameObject(string name)
    {
        throw new NotImplementedException();
    }
}
