using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named set of sprites that the Loader provides; GetSprite answers null for a name it lacks.
/// </summary>
public class SpriteCollection : MonoBehaviour
{
    public List<Sprite> sprites = new List<Sprite>();

    public Sprite GetSprite(string name)
    {
        return sprites.Find(sprite => sprite != null && sprite.name == name);
    }
}
