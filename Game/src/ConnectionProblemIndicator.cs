using UnityEngine;

/// <summary>
/// Marker shown while the battle connection is in trouble. It shows (its object and the marker child) only
/// while the trouble lasts.
/// </summary>
public class ConnectionProblemIndicator : SingletonMonoBehaviour<ConnectionProblemIndicator>
{
    public GameObject indicator;

    void EnsureIndicator()
    {
        if (indicator == null)
        {
            ChildParts.Ensure(this, ref indicator, "Indicator");
            ChildParts.TextOf(indicator).text = "Connection problem...";
            indicator.SetActive(false);
        }
    }

    public void Show()
    {
        EnsureIndicator();
        indicator.SetActive(true);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        EnsureIndicator();
        indicator.SetActive(false);
        gameObject.SetActive(false);
    }
}
