using UnityEngine;

/// <summary>
/// Arranges its active children in a grid, row by row, columns across and cellSize apart.
/// </summary>
public class GridBuilder : MonoBehaviour
{
    public int columns = 1;
    public Vector2 cellSize = new Vector2(100, 100);

    public void Build()
    {
        int index = 0;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf) continue;
            int perRow = System.Math.Max(1, columns);
            child.localPosition = new Vector3(index % perRow * cellSize.x, -(index / perRow) * cellSize.y, 0);
            index++;
        }
    }
}
