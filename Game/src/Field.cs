using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The battle field: its grid of cells, the items on them and the move range highlight.
/// Cells come from the server's "cells" ({x, y, item_id}); x is the column, y the row, both as the server counts
/// them (the field is never drawn flipped). A cell is named Cell_x_y.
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

    public Cell cellPrefab;
    public Item itemPrefab;
    public float cellSize = 1.2f;
    public float shiftTime = 0.4f;

    public Action<Item, AddItemStage, object> onItemAddedOnField;

    public int Width { get; private set; }
    public int Height { get; private set; }
    public bool IsFlipped { get; private set; }
    public int Entourage { get; private set; }

    Cell[,] cells = new Cell[0, 0];
    Action<Cell> onCellChoosed;

    void Awake()
    {
        ChildParts.Ensure(this, ref columnsTransform, "Columns");
        ChildParts.Ensure(this, ref otherObjectsTransform, "OtherObjects");
    }

    public void CreateField(JArray cells, Action<Cell> onCellChoosed, int x, int y)
    {
        Awake();
        foreach (var old in this.cells)
        {
            if (old != null) Destroy(old.gameObject);
        }
        this.onCellChoosed = onCellChoosed;
        IsFlipped = false;
        int width = 0, height = 0;
        foreach (JObject jCell in cells)
        {
            width = Math.Max(width, jCell["x"].Value<int>() + 1);
            height = Math.Max(height, jCell["y"].Value<int>() + 1);
        }
        Width = width;
        Height = height;
        this.cells = new Cell[width, height];
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                this.cells[i, j] = NewCell(i, j);
            }
        }
    }

    public void CreateEntourage(int entourage)
    {
        Entourage = entourage;
    }

    public void CreateItems(JArray cells)
    {
        foreach (JObject jCell in cells)
        {
            var id = ItemId(jCell);
            var cell = GetCell(jCell["x"].Value<int>(), jCell["y"].Value<int>());
            if (id != BattleItem.UNDEFINED && cell != null)
            {
                PutItem(cell, id, false, AddItemStage.OnEnvironmentStep, null);
            }
        }
    }

    /// <summary>
    /// Reveals the items of "opened_cells" ({x, y, item_id}), putting the item when the cell has none.
    /// </summary>
    public void ShowHiddenItems(JArray openedCells)
    {
        if (openedCells == null) return;
        foreach (JObject jCell in openedCells)
        {
            var cell = GetCell(jCell["x"].Value<int>(), jCell["y"].Value<int>());
            if (cell == null) continue;
            var id = ItemId(jCell);
            var item = cell.AttachedItem;
            if (item == null)
            {
                if (id != BattleItem.UNDEFINED) PutItem(cell, id, false, AddItemStage.OnShowHidden, null);
                continue;
            }
            if (id != BattleItem.UNDEFINED) item.Id = id;
            item.Hidden = false;
            if (onItemAddedOnField != null) onItemAddedOnField(item, AddItemStage.OnShowHidden, null);
        }
    }

    /// <summary>
    /// Puts the items of "generated_cells" ({x, y, item_id, token}) face down; the token of the card's owner goes to
    /// onItemAddedOnField.
    /// </summary>
    public void GenerateHiddenItems(JArray generatedCells)
    {
        if (generatedCells == null) return;
        foreach (JObject jCell in generatedCells)
        {
            var cell = GetCell(jCell["x"].Value<int>(), jCell["y"].Value<int>());
            if (cell == null) continue;
            var token = jCell["token"] != null && jCell["token"].Type != JTokenType.Null ? jCell["token"].Value<string>() : null;
            PutItem(cell, ItemId(jCell), true, AddItemStage.OnAddHidden, token);
        }
    }

    public Cell GetCell(int x, int y)
    {
        if (x < 0 || y < 0 || x >= Width || y >= Height) return null;
        return cells[x, y];
    }

    public PointXY GetXY(Cell cell)
    {
        if (cell == null) return null;
        return new PointXY(cell.x, cell.y);
    }

    public List<Cell> GetCellOfType(BattleItem id)
    {
        var result = new List<Cell>();
        foreach (var cell in AllCells())
        {
            var item = cell.AttachedItem;
            if (item != null && item.Id == id) result.Add(cell);
        }
        return result;
    }

    /// <summary>
    /// The ring of cells whose distance (the larger of the column and row differences) from x, y is radius.
    /// </summary>
    public List<Cell> GetCellsAtRadius(int x, int y, int radius)
    {
        var result = new List<Cell>();
        foreach (var cell in AllCells())
        {
            if (Distance(cell.x, cell.y, x, y) == radius) result.Add(cell);
        }
        return result;
    }

    /// <summary>
    /// The nearest cell holding one of the types, or null.
    /// </summary>
    public Cell GetNearestCellWithItemType(Cell from, List<BattleItem> types)
    {
        Cell nearest = null;
        int best = int.MaxValue;
        foreach (var cell in AllCells())
        {
            var item = cell.AttachedItem;
            if (item == null || !types.Contains(item.Id)) continue;
            int distance = Distance(cell.x, cell.y, from.x, from.y);
            if (distance < best)
            {
                best = distance;
                nearest = cell;
            }
        }
        return nearest;
    }

    public List<Cell> GetFirstColumnCells()
    {
        var result = new List<Cell>();
        for (int j = 0; j < Height; j++) result.Add(cells[0, j]);
        return result;
    }

    public void RemoveItemsFromFirstColumn()
    {
        foreach (var cell in GetFirstColumnCells())
        {
            var item = cell.AttachedItem;
            cell.AttachedItem = null;
            if (item != null) Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// Moves the field one column to the left: the first column's cells go, every other column slides into the
    /// place of the one before it (with the persons attached to its cells), and a new last column comes in with the
    /// items of newColumn (one id per row, 0 for none). Persons that were detached stay where they stand.
    /// Calls onComplete when the columns are in place.
    /// </summary>
    public void Shift(List<int> newColumn, Action onComplete)
    {
        StartCoroutine(Shifting(newColumn, onComplete));
    }

    IEnumerator Shifting(List<int> newColumn, Action onComplete)
    {
        var incoming = new Cell[Height];
        for (int j = 0; j < Height; j++)
        {
            incoming[j] = NewCell(Width, j);
        }
        var moving = new List<Cell>(AllCells());
        moving.RemoveAll(c => c.x == 0);
        moving.AddRange(incoming);
        var starts = moving.ConvertAll(c => c.transform.position);
        var offset = new Vector3(-cellSize, 0, 0);
        for (float t = 0; t < shiftTime; t += Time.deltaTime)
        {
            for (int i = 0; i < moving.Count; i++)
            {
                MoveCell(moving[i], starts[i] + offset * (t / shiftTime));
            }
            yield return null;
        }
        for (int i = 0; i < moving.Count; i++)
        {
            MoveCell(moving[i], starts[i] + offset);
        }
        for (int j = 0; j < Height; j++)
        {
            Destroy(cells[0, j].gameObject);
            for (int i = 0; i < Width; i++)
            {
                var cell = i < Width - 1 ? cells[i + 1, j] : incoming[j];
                cells[i, j] = cell;
                cell.x = i;
                cell.name = string.Format("Cell_{0}_{1}", i, j);
            }
        }
        for (int j = 0; j < Height && newColumn != null && j < newColumn.Count; j++)
        {
            if (newColumn[j] != 0)
            {
                PutItem(cells[Width - 1, j], (BattleItem)newColumn[j], false, AddItemStage.OnShift, null);
            }
        }
        if (onComplete != null) onComplete();
    }

    void MoveCell(Cell cell, Vector3 position)
    {
        cell.transform.position = position;
        foreach (var person in cell.AttachedPersons)
        {
            if (person != null) person.transform.position = position;
        }
    }

    /// <summary>
    /// Marks the cells around x, y within moveRange (not x, y itself); in a replay they are only shown, not choosable.
    /// </summary>
    public void ShowMoveRange(int x, int y, int moveRange, bool isReplay)
    {
        HideMoveRange();
        foreach (var cell in AllCells())
        {
            int distance = Distance(cell.x, cell.y, x, y);
            if (distance > 0 && distance <= moveRange)
            {
                cell.SetInMoveRange(true, !isReplay);
            }
        }
    }

    public void HideMoveRange()
    {
        foreach (var cell in AllCells())
        {
            cell.SetInMoveRange(false, false);
        }
    }

    /// <summary>
    /// The cell whose place is under position, or null (off the field, in mid-jump).
    /// </summary>
    internal Cell GetCellAt(Vector3 position)
    {
        foreach (var cell in AllCells())
        {
            var delta = cell.transform.position - position;
            if (Mathf.Abs(delta.x) < cellSize / 2 && Mathf.Abs(delta.y) < cellSize / 2) return cell;
        }
        return null;
    }

    IEnumerable<Cell> AllCells()
    {
        foreach (var cell in cells)
        {
            if (cell != null) yield return cell;
        }
    }

    static int Distance(int x1, int y1, int x2, int y2)
    {
        return Math.Max(Math.Abs(x1 - x2), Math.Abs(y1 - y2));
    }

    static BattleItem ItemId(JObject jCell)
    {
        var jId = jCell["item_id"] ?? jCell["id"];
        return jId == null || jId.Type == JTokenType.Null ? BattleItem.UNDEFINED : (BattleItem)jId.Value<int>();
    }

    Cell NewCell(int x, int y)
    {
        var cell = cellPrefab != null ? Instantiate(cellPrefab) : new GameObject().AddComponent<Cell>();
        cell.gameObject.SetActive(true);
        cell.name = string.Format("Cell_{0}_{1}", x, y);
        cell.transform.SetParent(columnsTransform, false);
        cell.transform.position = transform.position + new Vector3((x - (Width - 1) / 2f) * cellSize, (y - (Height - 1) / 2f) * cellSize, 0);
        cell.x = x;
        cell.y = y;
        cell.onChoosed = c => { if (onCellChoosed != null) onCellChoosed(c); };
        return cell;
    }

    void PutItem(Cell cell, BattleItem id, bool hidden, AddItemStage stage, object data)
    {
        var old = cell.AttachedItem;
        if (old != null) Destroy(old.gameObject);
        var item = itemPrefab != null ? Instantiate(itemPrefab) : new GameObject().AddComponent<Item>();
        item.gameObject.SetActive(true);
        item.transform.SetParent(cell.transform, false);
        item.transform.position = cell.transform.position;
        item.Id = id;
        item.Hidden = hidden;
        cell.AttachedItem = item;
        if (onItemAddedOnField != null) onItemAddedOnField(item, stage, data);
    }
}
