/*
 * Collects exception logs, merges repeats and posts them one at a time to a remote endpoint.
 * HandleLog queues each new Exception-type message and bumps the counter of a queued entry with
 * the same message and stack trace. A self-restarting coroutine wakes every m_SecondsPerBatch
 * seconds and, when the queue is non-empty, asks Rest for connectivity; the callback either
 * resolves the endpoint and limits from the config service or dequeues one log and posts it as
 * JSON. Once m_MaxEvents logs have been sent, posting stops and new exceptions are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.CrashLog
{
    internal class CrashHandler
    {
        /// <summary>
        /// Appended to the configured base address and formatted with the project id in OnConfig.
        /// </summary>
        private const string s_ApiUrl = "/api/projects/{0}/crash_log";

        readonly ILimitedQueue<CrashLog> m_Queue;
        readonly ICoroutineManager m_CoroutineManager;
        readonly IConfigService m_ConfigService;
        readonly Util.Rest m_Rest;
        readonly DeviceInfo m_DeviceInfo;

        readonly string m_ProjectId = "";
        readonly string m_UserId = "";
        readonly string m_Version = "";

        internal string m_EndPoint = "";

        /// <summary>
        /// Defaults used until the config service supplies values through the Set methods.
        /// </summary>
        long m_MaxMessagesPerBatch = 10;
        long m_SecondsPerBatch = 5;
        /// <summary>
        /// Count of logs posted so far, compared against m_MaxEvents by LoggingAllowed.
        /// </summary>
        int m_Messages;
        long m_MaxEvents = 100;

        /// <summary>
        /// Maps a log's hash to its queued instance so duplicates increment its Counter instead of
        /// being queued again; entries are removed once posted.
        /// </summary>
        readonly Dictionary<int, CrashLog> hashCodeToLog = new Dictionary<int, CrashLog>();

        /// <summary>
        /// With the default m_MaxEvents of 100, the 100th post makes this false, after which
        /// nothing is queued or posted.
        /// </summary>
        public bool LoggingAllowed { get { return m_Messages < m_MaxEvents; } }

        public int QueueSize { get { return m_Queue.Count; } }

        public CrashHandler(ICoroutineManager coroutineManager, IConfigService configService, DeviceInfo deviceInfo, Util.Rest rest, string projectId, string version, string userId)
        {
            m_CoroutineManager = coroutineManager;
            m_ConfigService = configService;
            m_Queue = new LimitedQueue<CrashLog>();

            m_ProjectId = projectId;
            m_Version = version;
            m_UserId = userId;

            m_DeviceInfo = deviceInfo;
            m_Rest = rest;

            // Requests a connectivity check at startup; with m_EndPoint still empty its callback
            // only starts the perf-events address lookup.
            m_Rest.InternetConnected(OnInternetConnectivity);

            m_CoroutineManager.StartCoroutine(CheckQueue());
        }

        void OnConfig(string configResponse)
        {
            // For base address B and project id abc the endpoint becomes
            // B/api/projects/abc/crash_log.
            m_EndPoint = string.Format(configResponse + s_ApiUrl, m_ProjectId);

            m_ConfigService.UrlFor("perf-max-batch-size", SetMaxBatchSize);
            m_ConfigService.UrlFor("perf-seconds-per-batch", SetSecondsPerBatch);
            m_ConfigService.UrlFor("perf-max-events", SetMaxEvents);
        }

        void SetMaxBatchSize(string batchSize)
        {
            // long.Parse throws if the configured value is not an integer.
            m_MaxMessagesPerBatch = long.Parse(batchSize);
        }

        void SetSecondsPerBatch(string secondsPerBatch)
        {
            m_SecondsPerBatch = long.Parse(secondsPerBatch);
        }

        void SetMaxEvents(string maxEvents)
        {
            m_MaxEvents = long.Parse(maxEvents);
        }

        IEnumerator CheckQueue()
        {  
            // The wait reads m_SecondsPerBatch on each run, so a newly configured interval applies
            // from the next cycle; each cycle posts at most one log and then starts a fresh copy
            // of itself, so the loop never ends.
            yield return new WaitForSeconds(m_SecondsPerBatch);
            TryPostLog();
            m_CoroutineManager.StartCoroutine(CheckQueue());
        }

        public void TryPostLog()
        {
            // Skipping the check on an empty queue means a later endpoint lookup waits until an
            // exception is queued.
            if (m_Queue.Count > 0)
            {
                m_Rest.InternetConnected(OnInternetConnectivity);
            }
        }

        internal virtual void OnInternetConnectivity(bool connected)
        {
            // While no endpoint is known this pass only starts the lookup and posts nothing, so
            // the queued log waits for the next wake.
            if (m_EndPoint == "")
            {
                m_ConfigService.UrlFor("perf-events", OnConfig);
            }
            else
            if (connected && m_Queue.Count > 0 && LoggingAllowed)
            {
                var log = m_Queue.Dequeue();
                PostLog(log);
                // Removing the hash lets a later identical exception be queued again as a new
                // entry with Counter 1.
                hashCodeToLog.Remove(log.GetHashCode());
            }
        }

        void PostLog(CrashLog log)
        {
            // These keys are the JSON field names the server receives; counter carries how many
            // identical exceptions were merged into this entry.
            var data = new Dictionary<string, string>();
            data.Add("user_id", m_UserId);
            data.Add("message", log.Message);
            data.Add("stack_trace", log.StackTrace);
            data.Add("log_level", log.LogType);
            data.Add("operating_system", m_DeviceInfo.OperatingSystem);
            data.Add("device_model", m_DeviceInfo.DeviceModel);
            data.Add("device_type", m_DeviceInfo.DeviceType);
            data.Add("graphics_device", m_DeviceInfo.GfxDeviceId);
            data.Add("version", m_Version);
            data.Add("counter", log.Counter.ToString());

            var dataJson = Json.Serialize(data);
            m_Rest.Execute(new Util.RestParams() { url = string.Format(m_EndPoint, m_ProjectId), body = dataJson, verb = Util.RestVerb.Post });
            m_Messages += 1;
        }

        public void HandleLog(string message, string stackTrace, string logType)
        {
            // Only the string "Exception" passes, matching LogType.ToString() as forwarded by
            // CrashReporting.
            if (logType == "Exception" && LoggingAllowed)
            {
                CrashLog log = new CrashLog(message, stackTrace, logType);
                int hashCode = log.GetHashCode();
                if (hashCodeToLog.ContainsKey(hashCode))
                    hashCodeToLog[hashCode].Increment();
                else
                {
                    m_Queue.Enqueue(log);
                    hashCodeToLog[hashCode] = log;
                }
            }
        }

        public CrashLog Peek()
        {
            return m_Queue.Peek();
        }
    }
}
