using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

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

    readonly Dictionary<string, Func<bool, IEnumerator>> sceneData = new Dictionary<string, Func<bool, IEnumerator>>();
    readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    readonly Dictionary<string, WebSocketPipe> webSocketPipes = new Dictionary<string, WebSocketPipe>();
    readonly Dictionary<string, List<JsonResponse>> jsonResponses = new Dictionary<string, List<JsonResponse>>();

    /// <summary>
    /// Gives what loads the server responses and sockets of a scene before it opens; its argument tells a reload.
    /// </summary>
    public void SetSceneData(string sceneName, Func<bool, IEnumerator> load)
    {
        sceneData[sceneName] = load;
    }

    public void AddWebSocketPipe(string name, WebSocketPipe pipe)
    {
        webSocketPipes[name] = pipe;
    }

    public void AddJsonResponse(string name, JsonResponse response)
    {
        if (!jsonResponses.ContainsKey(name))
        {
            jsonResponses[name] = new List<JsonResponse>();
        }
        jsonResponses[name].Add(response);
    }

    public void LoadScene(string sceneName, float globalScalePrecent, float zeroScalePercent, bool reload = false, Action onLoaded = null)
    {
        StartCoroutine(Load(sceneName, reload, onLoaded));
    }

    /// <summary>
    /// The responses and sockets are handed out while the scene starts, then dropped, so that the next load fetches its own.
    /// </summary>
    IEnumerator Load(string sceneName, bool reload, Action onLoaded)
    {
        LoadingWindow loadingWindow = SingletonMonoBehaviour<LoadingWindow>.Instance;
        // Only what the loading scene asks keeps the window open; a battle's error before this load asked nothing of it.
        ForceDontCloseLoadingWindowOnEnd = false;
        loadingWindow.SceneName = sceneName;
        loadingWindow.Open();
        Func<bool, IEnumerator> load;
        if (sceneData.TryGetValue(sceneName, out load))
        {
            yield return load(reload);
        }
        SceneManager.LoadScene(sceneName);
        yield return null;
        Debug.Log("Scene " + sceneName + " loaded");
        if (SceneLoadedBattleEvent != null)
        {
            SceneLoadedBattleEvent(sceneName);
        }
        if (onLoaded != null)
        {
            onLoaded();
        }
        if (!ForceDontCloseLoadingWindowOnEnd)
        {
            loadingWindow.Close();
        }
        ForceDontCloseLoadingWindowOnEnd = false;
        webSocketPipes.Clear();
        jsonResponses.Clear();
    }

    /// <summary>
    /// The object of that name that the current scene loaded; it is made on the first call and goes with the scene.
    /// </summary>
    public GameObject GetObject(string name)
    {
        GameObject obj;
        if (!objects.TryGetValue(name, out obj) || obj == null)
        {
            obj = Placeholders.Blank(name);
            obj.hideFlags = HideFlags.HideInHierarchy;
            objects[name] = obj;
        }
        return obj;
    }

    public T GetObject<T>(string name)
    {
        return GetObject(name).GetComponent<T>();
    }

    public WebSocketPipe GetWebSocketPipe(string name)
    {
        WebSocketPipe pipe;
        return webSocketPipes.TryGetValue(name, out pipe) ? pipe : null;
    }

    public int GetJsonResponseCount(string name)
    {
        List<JsonResponse> responses;
        return jsonResponses.TryGetValue(name, out responses) ? responses.Count : 0;
    }

    public JsonResponse GetJsonResponse(string name, int index)
    {
        return jsonResponses[name][index];
    }
}
