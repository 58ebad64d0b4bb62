using System;
using UnityEngine;

/// <summary>
/// The turn timer bar; TimeWastedEvent is called when the turn's time runs out.
/// </summary>
public class TurnTimeout : MonoBehaviour
{
    public Action TimeWastedEvent;

    public bool IsInitialized { get; private set; }

    public void Init(DateTime? turnStartTime, int turnSecondsPeriod)
    {
        throw new NotImplementedException();
    }

    public TimeSpan GetRemainingTime()
    {
        throw new NotImplementedException();
    }

    public void SetVisible(bool visible)
    {
        throw new NotImplementedException();
    }

    public void SetAutoShowMode()
    {
        throw new NotImplementedException();
    }

    public void SetMaxSliderValueAsCurrentValue()
    {
        throw new NotImplementedException();
    }
}
