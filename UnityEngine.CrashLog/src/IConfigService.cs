using System;

namespace UnityEngine.CrashLog
{
    interface IConfigService
    {
        /// <summary>
        /// Passes the address stored under key to resultCallback, possibly later.
        /// The URL is delivered through the callback rather than returned.
        /// </summary>
        void UrlFor(string key, Action<string> resultCallback);
    }
}
