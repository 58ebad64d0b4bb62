using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The turn timer bar; TimeWastedEvent is called once when the turn's time runs out.
/// The turn ends turnSecondsPeriod after the server's turn start time (UTC). In auto-show mode the bar shows itself
/// for the last autoShowSeconds. Visibility is a child object, so the timer keeps counting while hidden.
/// </summary>
public class TurnTimeout : MonoBehaviour
{
    public Action TimeWastedEvent;

    public GameObject bar;
    public Text timeText;
    public float autoShowSeconds = 10f;

    DateTime turnEnd;
    bool autoShow;
    bool wasted;

    public bool IsInitialized { get; private set; }

    /// <summary>
    /// The seconds the bar counts down from (its slider's maximum).
    /// </summary>
    public float MaxSliderValue { get; private set; }

    void Awake()
    {
        if (bar == null)
        {
            ChildParts.Ensure(this, ref bar, "Bar");
            bar.SetActive(false);
        }
        if (timeText == null)
        {
            var go = new GameObject("Time");
            go.transform.SetParent(bar.transform, false);
            timeText = go.AddComponent<Text>();
        }
    }

    /// <summary>
    /// A missing start or a period of 0 leaves the timer uninitialized (no turn is timed).
    /// </summary>
    public void Init(DateTime? turnStartTime, int turnSecondsPeriod)
    {
        Awake();
        IsInitialized = turnStartTime.HasValue && turnSecondsPeriod > 0;
        wasted = false;
        if (!IsInitialized) return;
        var start = turnStartTime.Value;
        if (start.Kind == DateTimeKind.Local) start = start.ToUniversalTime();
        turnEnd = DateTime.SpecifyKind(start, DateTimeKind.Utc).AddSeconds(turnSecondsPeriod);
        MaxSliderValue = turnSecondsPeriod;
        Refresh();
    }

    public TimeSpan GetRemainingTime()
    {
        if (!IsInitialized) return TimeSpan.Zero;
        var remaining = turnEnd - DateTime.UtcNow;
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
    }

    public void SetVisible(bool visible)
    {
        Awake();
        if (!visible) autoShow = false;
        bar.SetActive(visible);
    }

    public void SetAutoShowMode()
    {
        autoShow = true;
    }

    public void SetMaxSliderValueAsCurrentValue()
    {
        MaxSliderValue = (float)GetRemainingTime().TotalSeconds;
    }

    void Update()
    {
        if (!IsInitialized) return;
        Refresh();
        var remaining = GetRemainingTime();
        if (autoShow && !wasted && remaining.TotalSeconds <= autoShowSeconds && !bar.activeSelf)
        {
            bar.SetActive(true);
        }
        if (remaining <= TimeSpan.Zero && !wasted)
        {
            wasted = true;
            if (TimeWastedEvent != null) TimeWastedEvent();
        }
    }

    void Refresh()
    {
        timeText.text = string.Format("Turn time {0:0}s", Math.Ceiling(GetRemainingTime().TotalSeconds));
    }
}
