// Stand-in for the Unity engine (UnityEngine.WWW): a real HTTP request through HttpClient, to the
// address that the host map gives. Response header keys are upper-case, and "STATUS" holds the
// status line.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        Dictionary<string, string> m_Headers = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Send(url, postData, headers));
        }

        async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, StandInSettings.MapUrl(url));
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (var header in headers)
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                using (var response = await s_Client.SendAsync(request, m_Cancel.Token))
                {
                    var result = new Dictionary<string, string>();
                    result["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var h in response.Headers) result[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (var h in response.Content.Headers) result[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    m_Bytes = await response.Content.ReadAsByteArrayAsync();
                    m_Headers = result;
                    if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e is OperationCanceledException ? "Request aborted" : e.Message;
            }
            m_Done = true;
        }

        public string url { get; private set; }
        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// In this stub, progress jumps from 0 to 1 only on completion. Unity's WWW reports the
        /// fraction downloaded so far.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0f; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Dictionary<string, string> responseHeaders { get { return m_Done ? m_Headers : new Dictionary<string, string>(); } }
        public override bool keepWaiting { get { return !m_Done; } }

        public void Dispose() { m_Cancel.Cancel(); }
    }

    /// <summary>A real ping of the address that the host map gives; isDone turns true on a reply.</summary>
    public sealed class Ping
    {
        volatile bool m_Done;

        public Ping(string address)
        {
            ip = address;
            Task.Run(async () =>
            {
                try
                {
                    var reply = await new System.Net.NetworkInformation.Ping().SendPingAsync(StandInSettings.MapHost(address), 5000);
                    if (reply.Status != System.Net.NetworkInformation.IPStatus.Success) return;
                    time = (int)reply.RoundtripTime;
                    m_Done = true;
                }
                catch (Exception) { }
            });
        }

        public string ip { get; private set; }
        public int time { get; private set; } = -1;
        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// DestroyPing does nothing in this stub. Unity's frees the ping it started.
        /// </summary>
        public void DestroyPing() { }
    }
}
