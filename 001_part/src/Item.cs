using System;
using UnityEngine;

/// <summary>
/// A card item lying on a field cell.
/// </summary>
public class Item : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public SpriteRenderer additionalSpriteRenderer;

    public BattleItem Id { get; set; }

    public void SetAdditionalValue(int value)
    {
        throw new NotImplementedException();
    }

    public void PlayRedLightAnimation()
    {
        throw new NotImplementedException();
    }

    public void HideRedLightAnimation()
    {
        throw new NotImplementedException();
    }
}
