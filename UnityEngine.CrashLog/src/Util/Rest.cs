/*
 * Sends HTTP requests and runs a connectivity check, each as a coroutine on the injected coroutine
 * manager. Execute builds headers from RestParams, encodes the body for Post and starts Do. Do
 * creates the request through the factory, yields until it completes, passes it to the callback
 * and then disposes it. InternetConnected adds callbacks to a shared delegate and starts a ping
 * check. Whichever check finishes first invokes all pending callbacks and resets the delegate.
 */
using System;


using System.Text;

using System.Collections;

using System.Collections.Generic;

namespace UnityEngine.CrashLog.Util
{
    class Rest : IRest
    {
        private readonly ICoroutineManager m_CoroutineManager;
        private readonly IWWWFactory m_wwwFactory;
        /// <summary>
        /// Starts as a no-op, so invoking it never hits a null delegate.
        /// </summary>
        private Action<bool> InternetConnectivityCallback = cb => { };

        public Rest(ICoroutineManager coroutineManager, IWWWFactory wwwFactory)
        {
            m_CoroutineManager = coroutineManager;
            m_wwwFactory = wwwFactory;
        }

        public virtual void InternetConnected(Action<bool> callback)
        {
            InternetConnectivityCallback += callback;
            m_CoroutineManager.StartCoroutine(CheckConnection());
        }

        void InternetConnectivityResult(bool connected)
        {
            InternetConnectivityCallback(connected);
            // Resetting after firing makes each callback run once. A check from an earlier call
            // that finishes later then finds an empty delegate.
            InternetConnectivityCallback = cb => { };
        }

        IEnumerator CheckConnection()
        {
            var startTime = Time.timeSinceLevelLoad;
            var ping = new Ping("8.8.8.8");
            while (!ping.isDone)
            {
                // Gives up after 10 seconds of level time. Time.timeSinceLevelLoad restarts when a
                // level loads, so a load during the wait can stretch it.
                if (Time.timeSinceLevelLoad - startTime > 10.0f)
                {
                    InternetConnectivityResult(false);
                    yield break;
                }
                // Polls the ping once per frame.
                yield return new WaitForEndOfFrame();
            }
            InternetConnectivityResult(true);
        }

        public virtual void Execute(RestParams restParams)
        {
            var headers = new Dictionary<string, string>
            {
                {"Accept", restParams.acceptType}
            };

            // A custom header replaces the default of the same name, such as "Accept".
            if (restParams.customHeaders != null)
                foreach (var kvp in restParams.customHeaders)
                {
                    headers[kvp.Key] = kvp.Value;
                }

            // Content-Type is set whenever a body exists, even for Get, yet the body bytes are
            // sent only for Post. A custom Content-Type is kept.
            if (restParams.body != null)
                headers.TryAdd("Content-Type", "application/json");

            m_CoroutineManager.StartCoroutine(Do(
                    restParams.url,
                    restParams.verb == RestVerb.Post && restParams.body != null ? Encoding.UTF8.GetBytes(restParams.body) : null,
                    headers,
                    www => restParams.resultCallback(www)
                )
            );
        }

        private IEnumerator Do(string url, byte[] body, Dictionary<string, string> headers, Action<IWWW> resultCallback)
        {
            using (var www = m_wwwFactory.newWWW(url, body, headers))
            {
                // For a Unity WWW this resumes the coroutine once the request is done. The using
                // block disposes the handle after the callback returns, so callbacks must not keep
                // it.
                yield return www.WWW;

                resultCallback(www);
            }
        }

        /// <summary>
        /// Builds a warning from the request description, then the result or a no-result note, then
        /// the reason.
        /// </summary>
        private void LogError(RestParams restParams, IWWW www, string reason)
        {
            var sb = new StringBuilder();

            sb.AppendLine("REST Failed. Request was:");
            sb.Append(restParams.ToString());

            sb.AppendLine("Result:");
            sb.AppendLine(www != null ? www.ToString() : "There was no result");
            sb.AppendLine("Reason:");
            sb.AppendLine(reason);
            Debug.LogWarning(sb);
        }
    }
}
