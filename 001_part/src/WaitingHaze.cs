using System;

/// <summary>
/// A screen-wide haze that blocks input while a request is pending.
/// </summary>
public class WaitingHaze : SingletonMonoBehaviour<WaitingHaze>
{
    public void Show(bool showIndicator)
    {
        throw new NotImplementedException();
    }

    public void Hide()
    {
        throw new NotImplementedException();
    }
}
