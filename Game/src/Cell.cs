using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A field cell: the item lying on it and the persons standing on it. A cell inside the shown move range can be
/// tapped; the tap chooses it through the callback that the field got in CreateField.
/// </summary>
public class Cell : MonoBehaviour
{
    public GameObject choosedForJump;
    public GameObject moveRangeMark;

    Item attachedItem;
    readonly List<Person> attachedPersons = new List<Person>();

    internal int x;
    internal int y;
    internal Action<Cell> onChoosed;

    /// <summary>
    /// Null once the item is destroyed, as Unity compares destroyed objects with null.
    /// </summary>
    public Item AttachedItem
    {
        get { return attachedItem == null ? null : attachedItem; }
        set { attachedItem = value; }
    }

    /// <summary>
    /// True while the cell lies in the move range shown for a live (not replayed) turn.
    /// </summary>
    public bool IsChoosable { get; private set; }

    void Awake()
    {
        ChildParts.Ensure(this, ref choosedForJump, "ChoosedForJump");
        ChildParts.TextOf(choosedForJump).text = "chosen for jump";
        choosedForJump.SetActive(false);
        ChildParts.Ensure(this, ref moveRangeMark, "MoveRange");
        ChildParts.TextOf(moveRangeMark).text = "in move range";
        moveRangeMark.SetActive(false);
    }

    /// <summary>
    /// The player's tap on the cell; ignored outside the move range.
    /// </summary>
    public void Tap()
    {
        if (IsChoosable && onChoosed != null)
        {
            onChoosed(this);
        }
    }

    internal void SetInMoveRange(bool inRange, bool choosable)
    {
        IsChoosable = inRange && choosable;
        moveRangeMark.SetActive(inRange);
        // The tutorial's highlighted cell is the only one that a tap chooses.
        var battle = SingletonMonoBehaviour<Battle>.Instance;
        ChildParts.TextOf(moveRangeMark).text = battle != null && battle.tutorialCell == this ? "in move range: the tutorial's cell, tap here" : "in move range";
    }

    public void AttachPerson(Person person)
    {
        person.DetachFromCell();
        if (!attachedPersons.Contains(person))
        {
            attachedPersons.Add(person);
        }
        person.attachedCell = this;
        person.transform.position = transform.position;
        if (person.CompactHUD != null) person.CompactHUD.SetCell(name);
    }

    public bool IsPersonAttached(Person person)
    {
        return attachedPersons.Contains(person);
    }

    public Person GetAttachedPerson(int index)
    {
        attachedPersons.RemoveAll(p => p == null);
        return index < attachedPersons.Count ? attachedPersons[index] : null;
    }

    public int GetAttachedPersonsCount()
    {
        attachedPersons.RemoveAll(p => p == null);
        return attachedPersons.Count;
    }

    /// <summary>
    /// The persons stay where they stand; only their link to the cell goes.
    /// </summary>
    public void DetachAllPersons()
    {
        foreach (var person in attachedPersons)
        {
            if (person != null && person.attachedCell == this)
            {
                person.attachedCell = null;
            }
        }
        attachedPersons.Clear();
    }

    internal void DetachPerson(Person person)
    {
        attachedPersons.Remove(person);
    }

    internal IEnumerable<Person> AttachedPersons
    {
        get { return attachedPersons.ToArray(); }
    }
}
