using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of the craters on the field: the active craters are the ones lying on it.
/// </summary>
public class CraterPool : MonoBehaviour
{
    /// <summary>
    /// The craters on the field, as a list of its own (a crater may be put away while the list is walked).
    /// </summary>
    public List<Crater> GetActiveCraters()
    {
        return new List<Crater>(FindObjectsOfType<Crater>());
    }

    public void ReturnAllObjects()
    {
        foreach (var crater in GetActiveCraters())
        {
            crater.gameObject.SetActive(false);
            crater.transform.SetParent(transform, false);
        }
    }
}
