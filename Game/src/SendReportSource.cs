/// <summary>
/// Where a report was opened; its name is sent with it.
/// </summary>
public enum SendReportSource
{
    SettingsWindow
}
