using System;
using UnityEngine;

/// <summary>
/// One card of a deck in the battle menu.
/// </summary>
public class CardIcon : MonoBehaviour
{
    public BattleItem id;

    public void SetAdditionalItemId(BattleItem additionalId)
    {
        throw new NotImplementedException();
    }

    public void SetNormalDamage()
    {
        throw new NotImplementedException();
    }

    public void SetRageDamage(int rageCoeff)
    {
        throw new NotImplementedException();
    }
}
