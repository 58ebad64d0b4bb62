using System;
using UnityEngine;

/// <summary>
/// A named set of sprites that the Loader provides; GetSprite answers null for a name it lacks.
/// </summary>
public class SpriteCollection : MonoBehaviour
{
    public Sprite GetSprite(string name)
    {
        throw new NotImplementedException();
    }
}
