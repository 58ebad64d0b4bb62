using System;

/// <summary>
/// Loading screen shown while SceneName loads.
/// </summary>
public class LoadingWindow : SingletonMonoBehaviour<LoadingWindow>
{
    public string SceneName { get; set; }

    public void Open()
    {
        throw new NotImplementedException();
    }
}
