using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The battle field: its grid of cells, the items on them and the move range highlight.
/// </summary>
public class Field : MonoBehaviour
{
    /// <summary>
    /// When an item was put on the field.
    /// </summary>
    public enum AddItemStage
    {
        OnEnvironmentStep,
        OnShift,
        OnShowHidden,
        OnAddHidden
    }

    public Transform otherObjectsTransform;
    public Transform columnsTransform;

    public Action<Item, AddItemStage, object> onItemAddedOnField;

    public int Width { get; private set; }
    public int Height { get; private set; }
    public bool IsFlipped { get; private set; }

    public void CreateField(JArray cells, Action<Cell> onCellChoosed, int x, int y)
    {
        throw new NotImplementedException();
    }

    public void CreateEntourage(int entourage)
    {
        throw new NotImplementedException();
    }

    public void CreateItems(JArray cells)
    {
        throw new NotImplementedException();
    }

    public void ShowHiddenItems(JArray openedCells)
    {
        throw new NotImplementedException();
    }

    public void GenerateHiddenItems(JArray generatedCells)
    {
        throw new NotImplementedException();
    }

    public Cell GetCell(int x, int y)
    {
        throw new NotImplementedException();
    }

    public PointXY GetXY(Cell cell)
    {
        throw new NotImplementedException();
    }

    public List<Cell> GetCellOfType(BattleItem id)
    {
        throw new NotImplementedException();
    }

    public List<Cell> GetCellsAtRadius(int x, int y, int radius)
    {
        throw new NotImplementedException();
    }

    public Cell GetNearestCellWithItemType(Cell from, List<BattleItem> types)
    {
        throw new NotImplementedException();
    }

    public List<Cell> GetFirstColumnCells()
    {
        throw new NotImplementedException();
    }

    public void RemoveItemsFromFirstColumn()
    {
        throw new NotImplementedException();
    }

    public void Shift(List<int> newColumn, Action onComplete)
    {
        throw new NotImplementedException();
    }

    public void ShowMoveRange(int x, int y, int moveRange, bool isReplay)
    {
        throw new NotImplementedException();
    }

    public void HideMoveRange()
    {
        throw new NotImplementedException();
    }
}
