/*
 * Covers three building blocks of the crash log: LimitedQueue's size limit, Coroutine's state
 * rules against a CoroutineManager's registered list, and BaseWWW's status-code parsing. Each is
 * driven directly by hand, with no engine loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.CrashLog;
using UnityEngine.CrashLog.Util;
using Xunit;

namespace Tests
{
    public class CrashLogRulesTests
    {
        [Fact]
        public void LimitedQueueDropsPastItsLimitThrowsWhenStrictAndIsUnboundedAtZero()
        {
            var limited = new LimitedQueue<int>(false, 3);
            // In non-strict mode the fourth item is dropped and the first three are kept, as
            // DequeueAll shows.
            for (var i = 0; i < 4; i++) limited.Enqueue(i);
            Assert.Equal(3, limited.Count);
            Assert.True(limited.IsFull);
            Assert.Equal(new[] { 0, 1, 2 }, limited.DequeueAll());

            var strict = new LimitedQueue<int>(true, 1);
            strict.Enqueue(1);
            // With strict set, going over the limit throws instead of dropping.
            Assert.Throws<Exception>(() => strict.Enqueue(2));

            // The default constructor has no limit: even after 100 items, IsFull stays false.
            var unbounded = new LimitedQueue<int>();
            Assert.False(unbounded.IsFull);
            for (var i = 0; i < 100; i++) unbounded.Enqueue(i);
            Assert.Equal(100, unbounded.Count);
            Assert.False(unbounded.IsFull);
        }

        class Manager : CoroutineManager
        {
            public override object newWaitForSeconds(long timeout) { return null; }
        }

        static IEnumerator Count(List<int> steps)
        {
            // This iterator never ends and records each step it takes, so the test can see whether
            // MoveNext really advanced it.
            for (var i = 0; ; i++) { steps.Add(i); yield return null; }
        }

        [Fact]
        public void CoroutineStateDecidesWhetherItRegistersAndAdvances()
        {
            var manager = new Manager();
            var steps = new List<int>();
            var coroutine = new UnityEngine.CrashLog.Coroutine(manager, Count(steps));

            // Before Start, MoveNext returns false, and Pause leaves an unstarted coroutine in the
            // Stopped state.
            Assert.False(coroutine.MoveNext());
            coroutine.Pause();
            Assert.Equal(CoroutineState.Stopped, coroutine.getState());

            coroutine.Start();
            // Start registers the coroutine in the manager exactly once.
            Assert.Single(manager.coroutines);
            Assert.True(coroutine.MoveNext());
            Assert.Equal(new[] { 0 }, steps);

            coroutine.Pause();
            Assert.Equal(CoroutineState.Paused, coroutine.getState());
            // While paused, MoveNext returns true but does not advance the iterator.
            Assert.True(coroutine.MoveNext());
            Assert.Equal(new[] { 0 }, steps);

            coroutine.Start();
            Assert.Equal(CoroutineState.Running, coroutine.getState());
            // Starting again from Paused does not register the coroutine a second time.
            Assert.Single(manager.coroutines);

            coroutine.Stop();
            Assert.Empty(manager.coroutines);
            // Stop removes it from the manager, after which MoveNext returns false; a second Stop
            // is harmless.
            Assert.False(coroutine.MoveNext());
            coroutine.Stop();
            Assert.Equal(CoroutineState.Stopped, coroutine.getState());

            coroutine.Pause();
            coroutine.Stop();
            coroutine.Start();
            // Pause followed by Stop still ends Stopped, and Start registers it again.
            Assert.Single(manager.coroutines);
            Assert.Throws<NotSupportedException>(() => coroutine.Reset());
        }

        class Response : BaseWWW
        {
            readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
            /// <summary>
            /// A null status leaves out the STATUS header, which tests the no-header case.
            /// </summary>
            public Response(string status) { if (status != null) m_Headers["STATUS"] = status; }
            public override byte[] bytes { get { return null; } }
            public override string error { get { return null; } }
            public override Dictionary<string, string> responseHeaders { get { return m_Headers; } }
            public override object WWW { get { return null; } }
            public override void Dispose() { }
        }

        [Fact]
        public void StatusCodeIsReadFromTheStatusLineElseZero()
        {
            Assert.Equal(404, new Response("HTTP/1.1 404 Not Found").statusCode);
            Assert.Equal(0, new Response(null).statusCode);
            Assert.Equal(0, new Response("HTTP/1.1 OK").statusCode);
            // The code comes from the number in the STATUS line; a missing header, or a line with
            // no number, gives 0.
            Assert.Equal(0, new Response("garbage").statusCode);
        }
    }
}
