using System;
using UnityEngine;

/// <summary>
/// A field cell: the item lying on it and the persons standing on it.
/// </summary>
public class Cell : MonoBehaviour
{
    public GameObject choosedForJump;

    public Item AttachedItem { get; set; }

    public void AttachPerson(Person person)
    {
        throw new NotImplementedException();
    }

    public bool IsPersonAttached(Person person)
    {
        throw new NotImplementedException();
    }

    public Person GetAttachedPerson(int index)
    {
        throw new NotImplementedException();
    }

    public int GetAttachedPersonsCount()
    {
        throw new NotImplementedException();
    }

    public void DetachAllPersons()
    {
        throw new NotImplementedException();
    }
}
