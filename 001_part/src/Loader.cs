using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Loads scenes together with the objects, server responses and sockets they need, and hands those out by name.
/// </summary>
public class Loader : SingletonMonoBehaviour<Loader>
{
    public class JsonResponse
    {
        public JObject jSuccess;
        public JObject jError;
    }

    public event Action<string> SceneLoadedBattleEvent;

    public bool ForceDontCloseLoadingWindowOnEnd;

    public void LoadScene(string sceneName, float globalScalePrecent, float zeroScalePercent, bool reload = false, Action onLoaded = null)
    {
        throw new NotImplementedException();
    }

    public GameObject GetObject(string name)
    {
        throw new NotImplementedException();
    }

    public T GetObject<T>(string name)
    {
        throw new NotImplementedException();
    }

    public WebSocketPipe GetWebSocketPipe(string name)
    {
        throw new NotImplementedException();
    }

    public int GetJsonResponseCount(string name)
    {
        throw new NotImplementedException();
    }

    public JsonResponse GetJsonResponse(string name, int index)
    {
        throw new NotImplementedException();
    }
}
