using UnityEngine;

/// <summary>
/// Arranges its active children in a grid, row by row: columns cells a row, each cell cellSize apart,
/// from the top left.
/// </summary>
public class GridBuilder : MonoBehaviour
{
    public int columns = 1;
    public Vector2 cellSize = new Vector2(100, 100);

    public void Build()
    {
        int cell = 0;
        int perRow = columns > 0 ? columns : 1;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            child.localPosition = new Vector3(cell % perRow * cellSize.x, -(cell / perRow) * cellSize.y);
            cell++;
        }
    }
}
