public enum SendReportContent
{
    CurrentLogs
}
