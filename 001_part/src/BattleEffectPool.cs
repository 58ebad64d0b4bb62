using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of the battle's visual effects, by effect name.
/// </summary>
public class BattleEffectPool : MonoBehaviour
{
    public RapidEffect GetEffect(string effectName, Vector3 position, Transform parent)
    {
        throw new NotImplementedException();
    }

    public void ReturnEffect(RapidEffect effect)
    {
        throw new NotImplementedException();
    }

    public List<GameObject> GetActiveObjects(string effectName)
    {
        throw new NotImplementedException();
    }

    public void ReturnObjectToPool(GameObject item)
    {
        throw new NotImplementedException();
    }

    public void ReturnAllObjects()
    {
        throw new NotImplementedException();
    }
}
