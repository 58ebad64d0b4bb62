using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loading screen shown while SceneName loads.
/// </summary>
public class LoadingWindow : SingletonMonoBehaviour<LoadingWindow>
{
    public GameObject panel;
    public Text loadingText;

    public string SceneName { get; set; }

    public void Open()
    {
        loadingText.text = "Loading " + SceneName + "...";
        panel.SetActive(true);
    }

    public void Close()
    {
        panel.SetActive(false);
    }
}
