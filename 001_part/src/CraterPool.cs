using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of the craters on the field.
/// </summary>
public class CraterPool : MonoBehaviour
{
    public List<Crater> GetActiveCraters()
    {
        throw new NotImplementedException();
    }

    public void ReturnAllObjects()
    {
        throw new NotImplementedException();
    }
}
