using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Sends the game's analytics events.
/// </summary>
/// <remarks>
/// There is no analytics service here: each event is written to the log.
/// </remarks>
public class Analytics : SingletonMonoBehaviour<Analytics>
{
    public void LogEvent(AnalyticsEvent analyticsEvent, Dictionary<string, object> parameters)
    {
        string values = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
        Debug.Log("Analytics: " + analyticsEvent + (values.Length > 0 ? " (" + values + ")" : ""));
    }
}
