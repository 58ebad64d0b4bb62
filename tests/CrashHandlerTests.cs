/*
 * Tests CrashHandler against three local doubles: a coroutine manager whose waits return null, a
 * dictionary-backed config that answers UrlFor synchronously, and a Rest that reports a connection
 * and records posts instead of sending them. Logs go in through HandleLog and come out through
 * TryPostLog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.CrashLog;
using UnityEngine.CrashLog.Util;
using Xunit;

namespace Tests
{
    public class CrashHandlerTests
    {
        class Manager : CoroutineManager
        {
            public override object newWaitForSeconds(long timeout) { return null; }
        }

        class Config : IConfigService
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            /// <summary>
            /// The callback runs synchronously, and a missing key throws KeyNotFoundException.
            /// </summary>
            public void UrlFor(string key, Action<string> resultCallback) { resultCallback(Values[key]); }
        }

        class ConnectedRest : Rest
        {
            public readonly List<RestParams> Posted = new List<RestParams>();
            public ConnectedRest(ICoroutineManager manager) : base(manager, null) { }
            public override void InternetConnected(Action<bool> callback) { callback(true); }
            /// <summary>
            /// Posts are only recorded, so the test can inspect their url and body.
            /// </summary>
            public override void Execute(RestParams restParams) { Posted.Add(restParams); }
        }

        [Fact]
        public void OnlyExceptionsAreQueuedAndPostsStopAtTheEventLimit()
        {
            var manager = new Manager();
            var config = new Config();
            config.Values["perf-events"] = "http://crash.test";
            config.Values["perf-max-batch-size"] = "10";
            config.Values["perf-seconds-per-batch"] = "1";
            config.Values["perf-max-events"] = "2";
            var rest = new ConnectedRest(manager);
            var handler = new CrashHandler(manager, config, new DeviceInfo(), rest, "p1", "1.0", "u1");

            handler.HandleLog("an error", "trace", LogType.Error.ToString());
            handler.HandleLog("a warning", "trace", LogType.Warning.ToString());
            // Errors and warnings do not reach the queue; only the "Exception" log type does.
            Assert.Equal(0, handler.QueueSize);

            handler.HandleLog("first", "trace", "Exception");
            handler.HandleLog("first", "trace", "Exception");
            handler.HandleLog("second", "trace", "Exception");
            handler.HandleLog("third", "trace", "Exception");
            // The repeated "first" merges into one entry, which leaves three entries, and the
            // first of them has counter 2.
            Assert.Equal(3, handler.QueueSize);
            Assert.Equal(2, handler.Peek().Counter);

            // Five attempts produce only two posts, because perf-max-events is 2.
            for (var i = 0; i < 5; i++) handler.TryPostLog();

            Assert.Equal(2, rest.Posted.Count);
            Assert.Equal("http://crash.test/api/projects/p1/crash_log", rest.Posted[0].url);
            // The counter is sent as a JSON string, not as a number.
            Assert.Contains("\"counter\":\"2\"", rest.Posted[0].body);
            Assert.False(handler.LoggingAllowed);
            // With logging no longer allowed, an exception is still queued but will not be posted.
            handler.HandleLog("fourth", "trace", "Exception");
            Assert.Equal(1, handler.QueueSize);
        }
    }
}
