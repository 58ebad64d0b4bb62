/*
 * Creates a Unity WWW request from a URL, body and headers, wrapped as UnityWWW.
 */
using System.Collections.Generic;

namespace UnityEngine.CrashLog.Util
{
    class WWWFactory : IWWWFactory
    {
        public IWWW newWWW(string url, byte[] body, Dictionary<string, string> headers)
        {
            return new UnityWWW(new WWW(url, body, headers));
        }
    }
}
