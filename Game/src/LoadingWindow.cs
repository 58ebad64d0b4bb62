/*
 * Open shows a loading text naming SceneName and Close hides it; Loader sets SceneName just before
 * Open, so the text names the incoming scene.
 */
using UnityEngine.UI;

/// <summary>
/// Loading screen shown while SceneName loads.
/// </summary>
public class LoadingWindow : SingletonMonoBehaviour<LoadingWindow>
{
    public Text loadingText;

    public string SceneName { get; set; }

    public void Open()
    {
        loadingText.text = "Loading " + SceneName + "...";
        loadingText.gameObject.SetActive(true);
    }

    public void Close()
    {
        loadingText.gameObject.SetActive(false);
    }
}
