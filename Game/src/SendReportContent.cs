/// <summary>
/// Which logs a report carries; only CurrentLogs sends kept lines.
/// </summary>
public enum SendReportContent
{
    CurrentLogs
}
