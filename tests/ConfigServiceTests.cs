/*
 * Checks ConfigService, which fetches its configuration asynchronously and answers UrlFor
 * callbacks only once it has arrived, through a UnityCoroutineManager pumped by EngineLoop.
 * StandInServer supplies the configuration, and Logs captures Unity log messages of one type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.CrashLog;
using Xunit;

namespace Tests
{
    public class ConfigServiceTests
    {
        static List<string> Logs(LogType type)
        {
            var logs = new List<string>();
            // The handler is never removed, so it keeps collecting messages until the process
            // ends.
            Application.logMessageReceived += (condition, stackTrace, logType) => { if (logType == type) logs.Add(condition); };
            return logs;
        }

        [Fact]
        public void QueuedRequestsAreAnsweredOnceTheConfigArrivesAndUnknownKeysOnlyLogAnError()
        {
            var url = StandInServer.Start();
            var errors = Logs(LogType.Error);
            var service = new ConfigService(new UnityCoroutineManager());
            var answers = new List<string>();
            service.UrlFor("perf-events", answers.Add);
            service.UrlFor("perf-max-events", answers.Add);
            // Nothing is answered yet, because the fetch has not completed and both requests wait
            // in a queue.
            Assert.Empty(answers);

            Assert.True(EngineLoop.RunUntil(() => answers.Count == 2, 10f));
            // Answers arrive in request order: the perf-events URL comes first, then "100".
            Assert.Equal(new[] { url, "100" }, answers);

            service.UrlFor("no-such-key", answers.Add);
            // Once the config is loaded, an unknown key gets no callback and only an error is
            // logged.
            Assert.Equal(2, answers.Count);
            Assert.Contains("ConfigService could not find service url for service: no-such-key", errors);
        }

        [Fact]
        public void AFailedFetchLogsAWarning()
        {
            StandInServer.Start();
            var saved = StandInSettings.Hosts["public.cloud.example"];
            // The config host is pointed somewhere the fetch fails; the finally block restores it
            // for later tests.
            StandInSettings.Hosts["public.cloud.example"] = "http://127.0.0.1:1";
            try
            {
                var warnings = Logs(LogType.Warning);
                var answers = new List<string>();
                new ConfigService(new UnityCoroutineManager()).UrlFor("perf-events", answers.Add);
                Assert.True(EngineLoop.RunUntil(() => warnings.Count > 0, 10f));
                Assert.Empty(answers);
            }
            finally
            {
                StandInSettings.Hosts["public.cloud.example"] = saved;
            }
        }
    }
}
