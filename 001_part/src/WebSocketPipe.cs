using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// A WebSocket connection to the battle server that hands each JSON message to its success or error callback.
/// </summary>
public class WebSocketPipe
{
    public Action<WebSocketPipe, JObject> OnMessageSuccess;
    public Func<WebSocketPipe, JObject, bool> OnMessageError;

    public void ClearCallbacks()
    {
        OnMessageSuccess = null;
        OnMessageError = null;
    }

    public void CreateAndOpen()
    {
        throw new NotImplementedException();
    }

    public void Close(bool silently)
    {
        throw new NotImplementedException();
    }

    public void WaitForSignsOfLifeAndThenNoInternet()
    {
        throw new NotImplementedException();
    }
}
