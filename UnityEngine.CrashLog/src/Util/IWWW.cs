/*
 * Abstracts a disposable HTTP request handle and the factory that builds one from a URL, an
 * optional body and headers.
 */
using System;

using System.Collections.Generic;


namespace UnityEngine.CrashLog.Util
{
    public interface IWWW : IDisposable
    {
        byte[] bytes { get; }
        string error { get; }
        int statusCode { get; }
        Dictionary<string, string> responseHeaders { get; }
        /// <summary>
        /// The underlying request object that coroutines yield on.
        /// </summary>
        object WWW { get; }
        string GetHeader(string key);
    }

    public interface IWWWFactory
    {
        IWWW newWWW(string url, byte[] body, Dictionary<string, string> headers);
    }
}
