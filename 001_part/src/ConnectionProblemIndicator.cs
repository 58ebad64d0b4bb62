using UnityEngine;

/// <summary>
/// Marker shown while the battle connection is in trouble. Its object stays on (it is a singleton); the marker is a
/// child it shows and hides.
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
    }

    public void Hide()
    {
        EnsureIndicator();
        indicator.SetActive(false);
    }
}
