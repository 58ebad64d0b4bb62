/*
 * Holds one exception report and a repeat counter starting at 1; equality and hashing use only the
 * message and stack trace, so entries that differ in LogType or Counter still match.
 */
using UnityEngine.CrashLog;

namespace UnityEngine.CrashLog
{
    internal class CrashLog
    {
        public readonly string Message;
        public readonly string StackTrace;
        public readonly string LogType;
        public int Counter = 1;

        public CrashLog(string message, string stackTrace, string logType)
        {
            Message = message;
            StackTrace = stackTrace;
            LogType = logType;
        }

        public void Increment()
        {
            ++Counter;
        }

        public override bool Equals(object obj)
        {
            var other = (CrashLog) obj;
            return other.Message == Message && other.StackTrace == StackTrace;
        }

        public override int GetHashCode()
        {
            // The result is 42*(1+m)*(1+s) for string hashes m and s, wrapping on overflow in the
            // default unchecked context.
            var hash = 42;
            hash += hash * Message.GetHashCode();
            hash += hash * StackTrace.GetHashCode();
            return hash;
        }
    }
}
