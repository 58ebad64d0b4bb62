using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.CrashLog.Util
{
    enum RestVerb
    {
        Get,
        Post
    }

    interface IRest
    {
        void Execute(RestParams restParams);
    }

    class RestParams
    {
        public string url { get; set; }
        public string acceptType { get; set; }
        public string body{ get; set; }
        public Dictionary<string,string> customHeaders { get; set; }
        public Action<IWWW> resultCallback { get; set; }
        public RestVerb verb { get; set; }

        public RestParams ()
        {
            acceptType = "*/*";
            url = "";
            customHeaders = new Dictionary<string, string>();
            resultCallback = r => {};
        }

        /// <summary>
        /// Produces a multi-line description for REST failure warnings. A null body prints as
        /// "&lt;null&gt;", and the custom-header section appears only when there are headers.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("verb:" + verb);
            sb.AppendLine("url:" + url);
            sb.AppendLine("accept-type:" + acceptType);
            sb.AppendLine("body:" + GetBodySafe());
            if (customHeaders != null && customHeaders.Count > 0)
            {
                sb.AppendLine("customHeaders:");
                foreach (var item in customHeaders)
                {
                    sb.AppendLine("  key:" + item.Key + " value:" + item.Value);
                }
            }

            return sb.ToString();
        }

        string GetBodySafe()
        {
            return body ?? "<null>";
        }
    }
}
