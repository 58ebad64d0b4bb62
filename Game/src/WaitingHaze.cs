using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A screen-wide haze that blocks input while a request is pending.
/// </summary>
public class WaitingHaze : SingletonMonoBehaviour<WaitingHaze>
{
    public Text hazeText;
    public GameObject indicator;

    public void Show(bool showIndicator)
    {
        hazeText.text = "Please wait...";
        hazeText.gameObject.SetActive(true);
        indicator.SetActive(showIndicator);
    }

    public void Hide()
    {
        hazeText.gameObject.SetActive(false);
        indicator.SetActive(false);
    }
}
