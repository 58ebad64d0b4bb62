using System;
using UnityEngine;

/// <summary>
/// A person's rage bar with its multiplier label.
/// </summary>
public class RageProgress : MonoBehaviour
{
    public GameObject RageMultiplier;

    public void SetRageMultiplierText(int rageCoeff)
    {
        throw new NotImplementedException();
    }
}
