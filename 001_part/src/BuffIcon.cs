using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A buff's icon with its power and remaining steps.
/// </summary>
public class BuffIcon : MonoBehaviour
{
    public Text powerText;
    public Text remainingStepsText;

    public void SetParameters(int duration, int power, BattleItem id, Luck luck)
    {
        throw new NotImplementedException();
    }

    public void SetSprite(BattleItem id)
    {
        throw new NotImplementedException();
    }
}
