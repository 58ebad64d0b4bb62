// Stand-in for BestHTTP (BestHTTP.HTTPRequest): a real request through HttpClient, sent to the
// address that the engine's host map gives; its callback runs on the engine's main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ThirdParty;
using UnityEngine;

namespace BestHTTP
{
    public class HTTPRequest
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        /// <summary>
        /// Each request here has a fixed 60-second limit on the whole exchange, while BestHTTP
        /// gives each request a settable Timeout that is 60 seconds by default.
        /// </summary>
        static readonly TimeSpan s_Timeout = TimeSpan.FromSeconds(60);

        readonly OnRequestFinishedDelegate m_Callback;
        readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            m_Callback = callback;
        }

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }
        public byte[] RawData { get; set; }
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public void AddHeader(string name, string value)
        {
            m_Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            FrameHook.Ensure();
            Task.Run(Run);
            return this;
        }

        async Task Run()
        {
            HTTPResponse response = null;
            HTTPRequestStates state;
            Exception error = null;
            using (var cancel = new CancellationTokenSource(s_Timeout))
            {
                try
                {
                    var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), StandInSettings.MapUrl(Uri.AbsoluteUri));
                    if (RawData != null) message.Content = new ByteArrayContent(RawData);
                    // A content header such as Content-Type is moved to the body's headers. There
                    // it replaces an earlier value of the same name, and it is dropped when
                    // RawData is null. BestHTTP sends each added value as given.
                    foreach (var header in m_Headers)
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        {
                            message.Content.Headers.Remove(header.Key);
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    using (var answer = await s_Client.SendAsync(message, cancel.Token))
                    {
                        var headers = new Dictionary<string, List<string>>();
                        foreach (var h in answer.Headers.Concat(answer.Content.Headers)) headers[h.Key.ToLowerInvariant()] = h.Value.ToList();
                        var data = await answer.Content.ReadAsByteArrayAsync(cancel.Token);
                        response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, data, headers);
                        state = HTTPRequestStates.Finished;
                    }
                }
                catch (OperationCanceledException e) when (cancel.IsCancellationRequested)
                {
                    state = HTTPRequestStates.TimedOut;
                    error = e;
                }
                catch (Exception e)
                {
                    state = HTTPRequestStates.Error;
                    error = e;
                }
            }
            FrameHook.Post(() =>
            {
                State = state;
                Response = response;
                Exception = error;
                if (m_Callback != null) m_Callback(this, response);
            });
        }
    }
}
