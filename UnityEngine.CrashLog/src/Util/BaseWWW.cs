/*
 * Gives IWWW implementations shared logic built on their abstract members: header lookup with
 * upper-cased keys, a status code parsed from the STATUS header, and a text dump of the error,
 * headers and body.
 */
using System.Text;

using System.Collections.Generic;

namespace UnityEngine.CrashLog.Util
{
    public abstract class BaseWWW : IWWW
    {
        public virtual int statusCode
        {
            get
            {
                var status = GetHeader("STATUS");
                if (status != null)
                {
                    // Splits into at most three parts. For example, "HTTP/1.1 404 Not Found" gives
                    // "404" as the second part. A missing or non-numeric code falls through to 0.
                    var parts = status.Split(new[] {' '}, 3);
                    if (parts.Length > 1)
                    {
                        int statusCode = 0;
                        if (int.TryParse(parts[1], out statusCode))
                        {
                            return statusCode;
                        }
                    }
                }

                return 0;
            }
        }

        public virtual string GetHeader(string key)
        {
            string value;
            // The key is upper-cased before lookup, so it matches only if responseHeaders stores
            // upper-case keys. A missing key leaves value null, and key itself must not be null.
            responseHeaders.TryGetValue(key.ToUpper(), out value);
            return value;
        }

        public override string ToString()
        {
            var s = new StringBuilder();
            if (error != null)
            {
                s.AppendLine("Error:" + error);
            }
            s.AppendLine("Headers:");
            if (responseHeaders != null)
            {
                foreach (var header in responseHeaders)
                {
                    s.AppendLine("  key:" + header.Key + " value:" + header.Value);
                }
            }
            if (bytes != null)
            {
                // The body is decoded as UTF-8 whatever charset the response declares.
                s.AppendLine("Body:" + Encoding.UTF8.GetString(bytes, 0, bytes.Length));
            }
            return s.ToString();
        }

        public abstract byte[] bytes { get; }
        public abstract string error { get; }
        public abstract Dictionary<string, string> responseHeaders { get; }
        public abstract object WWW { get; }
        public abstract void Dispose();
    }
}
