using UnityEngine;

/// <summary>
/// The arrow rain effect's arrows: where they fall from or onto, and their drawing order there.
/// </summary>
public class ArrowRain : MonoBehaviour
{
    public int x;
    public int y;
    public int sortingOrder;
    public bool isFlipped;

    public void SetArrowsOrder(int x, int y, int sortingOrder, bool isFlipped)
    {
        this.x = x;
        this.y = y;
        this.sortingOrder = sortingOrder;
        this.isFlipped = isFlipped;
    }
}
