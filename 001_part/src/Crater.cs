using System;
using UnityEngine;

/// <summary>
/// A crater left on the field that lasts a number of rounds.
/// </summary>
public class Crater : MonoBehaviour
{
    public void DecreaseRoundsRest()
    {
        throw new NotImplementedException();
    }
}
