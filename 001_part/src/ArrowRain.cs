using System;
using UnityEngine;

/// <summary>
/// The arrow rain effect's arrows.
/// </summary>
public class ArrowRain : MonoBehaviour
{
    public void SetArrowsOrder(int x, int y, int sortingOrder, bool isFlipped)
    {
        throw new NotImplementedException();
    }
}
