using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hidden object kept across scenes whose Update hands each open WebSocketPipe's messages out on the main thread.
/// </summary>
public class WebSocketPipePump : MonoBehaviour
{
    private static WebSocketPipePump instance;
    private static readonly List<WebSocketPipe> pipes = new List<WebSocketPipe>();

    public static void Add(WebSocketPipe pipe)
    {
        if (instance == null)
        {
            GameObject go = new GameObject("WebSocketPipePump");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<WebSocketPipePump>();
        }
        if (!pipes.Contains(pipe)) pipes.Add(pipe);
    }

    void Update()
    {
        foreach (WebSocketPipe pipe in pipes.ToArray())
        {
            try
            {
                pipe.Dispatch();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
