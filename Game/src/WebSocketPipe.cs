using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// A WebSocket connection to the battle server that hands each JSON message to its success or error callback.
/// Messages are handed out on the engine's main thread, in the order they came; while no callback is set they wait.
/// </summary>
public class WebSocketPipe
{
    public Action<WebSocketPipe, JObject> OnMessageSuccess;
    public Func<WebSocketPipe, JObject, bool> OnMessageError;

    /// <summary>
    /// Seconds that WaitForSignsOfLifeAndThenNoInternet waits for a message before it tells that the internet is gone.
    /// </summary>
    public static float signsOfLifeTimeout = 5f;

    private readonly string url;
    private readonly ConcurrentQueue<JObject> messages = new ConcurrentQueue<JObject>();
    private ClientWebSocket socket;
    private CancellationTokenSource cancel;
    private Task sending = Task.CompletedTask;
    private float lastMessageTime;
    private float waitForSignsOfLifeSince = -1f;

    public WebSocketPipe(string url)
    {
        this.url = url;
    }

    public string Url { get { return url; } }

    public bool IsOpen { get { return socket != null && socket.State == WebSocketState.Open; } }

    public void ClearCallbacks()
    {
        OnMessageSuccess = null;
        OnMessageError = null;
    }

    /// <summary>
    /// Connects (again) to the pipe's address; a connection that can't be made comes as an error message.
    /// </summary>
    public void CreateAndOpen()
    {
        Close(true);
        WebSocketPipePump.Add(this);
        socket = new ClientWebSocket();
        cancel = new CancellationTokenSource();
        lastMessageTime = Time.realtimeSinceStartup;
        ClientWebSocket current = socket;
        CancellationToken token = cancel.Token;
        string address = StandInSettings.MapUrl(url);
        if (address.StartsWith("http")) address = "ws" + address.Substring(4);
        Task.Run(() => Receive(current, address, token));
    }

    private async Task Receive(ClientWebSocket current, string address, CancellationToken token)
    {
        try
        {
            await current.ConnectAsync(new Uri(address), token);
            byte[] buffer = new byte[16384];
            StringBuilder text = new StringBuilder();
            while (current.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await current.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                if (result.MessageType == WebSocketMessageType.Close) break;
                text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                if (!result.EndOfMessage) continue;
                messages.Enqueue(JObject.Parse(text.ToString()));
                text.Length = 0;
            }
            if (!token.IsCancellationRequested) Lost("SOCKET_CLOSED");
        }
        catch (Exception e)
        {
            if (!token.IsCancellationRequested) Lost(e.GetBaseException().Message);
        }
    }

    private void Lost(string reason)
    {
        // 38 is the socket error: Battle leaves the reconnection to the turn timeout and the no-internet window.
        messages.Enqueue(new JObject { ["action_id"] = "socket_error", ["error_code"] = 38, ["error_message"] = reason });
    }

    /// <summary>
    /// Sends one JSON message; sends keep their order.
    /// </summary>
    public void Send(JObject message)
    {
        ClientWebSocket current = socket;
        if (current == null)
        {
            Debug.LogWarning("WebSocketPipe: not open, not sent: " + message.ToString(Newtonsoft.Json.Formatting.None));
            return;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
        sending = sending.ContinueWith(async _ =>
        {
            for (int i = 0; i < 500 && current.State == WebSocketState.Connecting; i++) await Task.Delay(10);
            if (current.State == WebSocketState.Open)
                await current.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }).Unwrap();
    }

    public void Close(bool silently)
    {
        ClientWebSocket current = socket;
        if (current == null) return;
        socket = null;
        cancel.Cancel();
        waitForSignsOfLifeSince = -1f;
        if (current.State == WebSocketState.Open)
        {
            sending = sending.ContinueWith(_ => current.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None)).Unwrap();
        }
        if (!silently) Lost("SOCKET_CLOSED");
    }

    /// <summary>
    /// Waits a while for any message from the server; when none comes the no-internet window opens.
    /// </summary>
    public void WaitForSignsOfLifeAndThenNoInternet()
    {
        waitForSignsOfLifeSince = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Hands the messages that came to the callbacks; the pump calls it on the main thread each frame.
    /// </summary>
    public void Dispatch()
    {
        JObject message;
        while ((OnMessageSuccess != null || OnMessageError != null) && messages.TryPeek(out message))
        {
            messages.TryDequeue(out message);
            lastMessageTime = Time.realtimeSinceStartup;
            waitForSignsOfLifeSince = -1f;
            if (message["error_code"] != null)
            {
                if (OnMessageError == null || !OnMessageError(this, message))
                {
                    Debug.LogWarning("WebSocketPipe error " + message["error_code"] + " " + message["error_message"]);
                }
            }
            else if (OnMessageSuccess != null)
            {
                OnMessageSuccess(this, message);
            }
        }
        if (waitForSignsOfLifeSince >= 0 && lastMessageTime < waitForSignsOfLifeSince && Time.realtimeSinceStartup - waitForSignsOfLifeSince > signsOfLifeTimeout)
        {
            waitForSignsOfLifeSince = -1f;
            SingletonMonoBehaviour<WindowManager>.Instance.Open<NoInternetConnectionWindow>();
        }
    }
}
