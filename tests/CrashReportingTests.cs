/*
 * Checks the full CrashReporting pipeline: Init subscribes to Unity's log, Debug.LogException
 * feeds it, and the reports reach CrashLogService in StandInServer under project id "p1".
 * ResetCrashReporting has to run first, so that this test's Init replaces the handler made at the
 * game's start.
 */
using System;
using System.Linq;
using Servers;
using UnityEngine;
using UnityEngine.CrashLog;
using Xunit;

namespace Tests
{
    public class CrashReportingTests
    {
        static Exception Thrown(string message)
        {
            // The exception is thrown and caught so it carries a stack trace that names this
            // method.
            try { throw new InvalidOperationException(message); }
            catch (Exception e) { return e; }
        }

        /// <summary>Forgets an earlier Init (the game's start makes one), so that this test's Init takes effect.</summary>
        static void ResetCrashReporting()
        {
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            // Clearing the private static handler through reflection lets the next Init create a
            // new one.
            typeof(CrashReporting).GetField("s_CrashHandler", flags).SetValue(null, null);
            // A delegate built from the same static Log method compares equal, so -= removes the
            // subscription made by the earlier Init.
            Application.logMessageReceived -= (Application.LogCallback)Delegate.CreateDelegate(typeof(Application.LogCallback), typeof(CrashReporting).GetMethod("Log", flags));
        }

        [Fact]
        public void RepeatedExceptionsArePostedOnceWithTheirCount()
        {
            StandInServer.Start();
            ResetCrashReporting();
            CrashReporting.Init("p1", "1.0", "u1");
            var repeated = Thrown("repeated");
            // Logging the same exception object three times must yield a single report with
            // counter "3".
            for (var i = 0; i < 3; i++) Debug.LogException(repeated);
            Debug.LogException(Thrown("single"));

            // Two reports are expected: one for the repeated exception and one for the single one.
            Assert.True(EngineLoop.RunUntil(() => CrashLogService.Reports.TryGetValue("p1", out var r) && r.Count == 2, 30f));

            var reports = CrashLogService.Reports["p1"].ToArray();
            var first = reports.Single(r => r.GetProperty("message").GetString() == "InvalidOperationException: repeated");
            var second = reports.Single(r => r.GetProperty("message").GetString() == "InvalidOperationException: single");
            Assert.Equal("3", first.GetProperty("counter").GetString());
            Assert.Equal("1", second.GetProperty("counter").GetString());
            Assert.Contains("Thrown", first.GetProperty("stack_trace").GetString());
            foreach (var report in reports)
            {
                Assert.Equal("u1", report.GetProperty("user_id").GetString());
                Assert.Equal("1.0", report.GetProperty("version").GetString());
                // Each report carries Init's user id and version, plus device fields read from
                // SystemInfo.
                Assert.Equal("Exception", report.GetProperty("log_level").GetString());
                Assert.Equal(SystemInfo.operatingSystem, report.GetProperty("operating_system").GetString());
                Assert.Equal(SystemInfo.deviceModel, report.GetProperty("device_model").GetString());
                Assert.Equal("Desktop", report.GetProperty("device_type").GetString());
                Assert.Equal("0", report.GetProperty("graphics_device").GetString());
            }
        }
    }
}
