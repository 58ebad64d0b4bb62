public enum SendReportSource
{
    SettingsWindow
}
