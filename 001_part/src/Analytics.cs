using System;
using System.Collections.Generic;

/// <summary>
/// Sends the game's analytics events.
/// </summary>
public class Analytics : SingletonMonoBehaviour<Analytics>
{
    public void LogEvent(AnalyticsEvent analyticsEvent, Dictionary<string, object> parameters)
    {
        throw new NotImplementedException();
    }
}
