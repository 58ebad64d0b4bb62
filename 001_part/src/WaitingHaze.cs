using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A screen-wide haze that blocks input while a request is pending.
/// </summary>
public class WaitingHaze : SingletonMonoBehaviour<WaitingHaze>
{
    public GameObject haze;
    public GameObject indicator;
    public Text indicatorText;

    public void Show(bool showIndicator)
    {
        haze.SetActive(true);
        indicatorText.text = "Please wait...";
        indicator.SetActive(showIndicator);
    }

    public void Hide()
    {
        haze.SetActive(false);
    }
}
