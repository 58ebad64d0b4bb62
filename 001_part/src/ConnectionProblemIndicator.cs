using System;

/// <summary>
/// Marker shown while the battle connection is in trouble.
/// </summary>
public class ConnectionProblemIndicator : SingletonMonoBehaviour<ConnectionProblemIndicator>
{
    public void Show()
    {
        throw new NotImplementedException();
    }

    public void Hide()
    {
        throw new NotImplementedException();
    }
}
