using System;

namespace UnityEngine.CrashLog
{
    interface IConfigService
    {
        /// <summary>
        /// The URL is delivered through the callback rather than returned.
        /// </summary>
        void UrlFor(string key, Action<string> resultCallback);
    }
}
