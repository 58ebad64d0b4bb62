/*
 * Resolves service addresses by key from a configuration dictionary fetched over HTTP. A UrlFor
 * call made while no entries exist is queued and starts a coroutine that downloads the JSON for
 * the current environment, copies every entry into m_Config, then replays the queued requests
 * through UrlFor. Once the dictionary holds entries, UrlFor answers synchronously, and an unknown
 * key only logs an error without invoking the callback.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace UnityEngine.CrashLog
{
    internal class ConfigService : IConfigService
    {
        private const string s_ConfigUrl = "https://public.cloud.example/config/{0}";
        private static string s_Environment = "production";

        readonly ICoroutineManager m_CoroutineManager;

        struct ConfigRequest
        {
            public ConfigRequest(string key, Action<string> callback)
            {
                Callback = callback;
                Key = key;
            }

            public Action<string> Callback;
            public string Key;
        }

        readonly Dictionary<string, string> m_Config = new Dictionary<string, string>();
        /// <summary>
        /// Requests made while m_Config is still empty; cleared after they are replayed.
        /// </summary>
        readonly List<ConfigRequest> callbacks = new List<ConfigRequest>();

        public ConfigService(ICoroutineManager coroutineManager)
        {
            m_CoroutineManager = coroutineManager;
        }

        public void UrlFor(string key, Action<string> resultCallback)
        {
            // An empty dictionary is what marks the configuration as not yet loaded.
            if (m_Config.Count == 0)
            {
                callbacks.Add(new ConfigRequest(key, resultCallback));
                m_CoroutineManager.StartCoroutine(CheckForConfigResponse());
            }
            else
            {
                if (m_Config.ContainsKey(key))
                {
                    resultCallback(m_Config[key]);
                }
                else
                {
                    Debug.LogError("ConfigService could not find service url for service: " + key);
                }
            }
        }

        IEnumerator CheckForConfigResponse()
        {
            using (WWW www = new WWW(string.Format(s_ConfigUrl, s_Environment)))
            {
                yield return www;
                if (www.isDone)
                {
                    // On a failed request the queued callbacks stay in the list and this coroutine
                    // does not replay them.
                    if (string.IsNullOrEmpty(www.error))
                    {
                        var response = Json.Deserialize(www.text) as Dictionary<string, object>;
                        foreach (var entry in response)
                        {
                            // A value that is not a string becomes null through the as cast, so
                            // its key exists but yields null.
                            m_Config[entry.Key] = entry.Value as string;
                        }
                        // Replay runs only after all entries are copied, so every queued key is
                        // checked against the full dictionary.
                        DispatchQueuedRequests();
                        response = null;
                    }
                    else
                        Debug.LogWarning(www.error);
                }
            }
        }

        void DispatchQueuedRequests()
        {
            foreach (var request in callbacks)
            {
                UrlFor(request.Key, request.Callback);
            }
            callbacks.Clear();
        }
    }
}
