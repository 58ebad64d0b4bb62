using System;
using UnityEngine;

/// <summary>
/// Arranges its children in a grid.
/// </summary>
public class GridBuilder : MonoBehaviour
{
    public void Build()
    {
        throw new NotImplementedException();
    }
}
