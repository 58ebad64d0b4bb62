/*
 * Adapts a Unity WWW request to IWWW by forwarding bytes, error, response headers and disposal to
 * the wrapped object. It also exposes that object for coroutines to yield on.
 */
using System.Collections.Generic;

namespace UnityEngine.CrashLog.Util
{
    public class UnityWWW : BaseWWW
    {
        WWW m_WWW;

        public override byte[] bytes
        {
            get
            {
                return m_WWW.bytes;
            }
        }

        public override string error
        {
            get
            {
                return m_WWW.error;
            }
        }

        public override Dictionary<string, string> responseHeaders
        {
            get
            {
                return m_WWW.responseHeaders;
            }
        }

        public override object WWW
         {
             get
            {
                return m_WWW;
            }
         }

        public UnityWWW(WWW www)
        {
            m_WWW = www;
        }

        /// <summary>
        /// The wrapper owns the WWW and disposes it here, so neither may be used afterwards.
        /// </summary>
        public override void Dispose() {
            m_WWW.Dispose();
        }
    }
}
