using UnityEngine;

/// <summary>
/// Sets the drawing order of an object's renderers.
/// </summary>
public class Sorter : MonoBehaviour
{
    public int order;

    public int GetCurrentOrder()
    {
        return order;
    }

    public void SetOrder(int order)
    {
        this.order = order;
    }
}
