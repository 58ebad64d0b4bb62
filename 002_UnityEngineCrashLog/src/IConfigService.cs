using System;

namespace UnityEngine.CrashLog
{
    interface IConfigService
    {
        /// <summary>
        /// Passes the address stored under key to resultCallback, possibly later.
        /// </summary>
        void UrlFor(string key, Action<string> resultCallback);
    }
}
