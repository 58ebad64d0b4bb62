using System;
using UnityEngine;

/// <summary>
/// The small HUD that follows a person on the field, with its buff icons.
/// </summary>
public class CompactHUD : MonoBehaviour
{
    public BuffIcon GetBuffIcon(BattleItem id)
    {
        throw new NotImplementedException();
    }
}
