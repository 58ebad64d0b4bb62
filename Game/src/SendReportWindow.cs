using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sends a problem report to the game server: the player's message with the logs the window was
/// opened with. The window keeps the latest log lines from the start of the game, so the current
/// logs can go with a report.
/// </summary>
public class SendReportWindow : Window
{
    const int KeptLogLines = 300;
    const int ShownLogLines = 5;

    static readonly Queue<string> keptLogs = new Queue<string>();

    public InputField messageField;
    public Text logsText;
    public Text statusText;

    SendReportSource source;
    string logs = "";

    /// <summary>
    /// Keeps one log line; App subscribes it to the engine's log at the game's start.
    /// </summary>
    public static void KeepLog(string condition, string stackTrace, LogType type)
    {
        lock (keptLogs)
        {
            keptLogs.Enqueue(type + ": " + condition);
            while (keptLogs.Count > KeptLogLines) keptLogs.Dequeue();
        }
    }

    public void Init(SendReportContent content, SendReportSource source)
    {
        this.source = source;
        string[] lines;
        lock (keptLogs)
        {
            lines = content == SendReportContent.CurrentLogs ? keptLogs.ToArray() : new string[0];
        }
        logs = string.Join("\n", lines);
        // Only the latest lines are shown; all of them are sent.
        int from = System.Math.Max(0, lines.Length - ShownLogLines);
        logsText.text = string.Join("\n", lines, from, lines.Length - from);
        statusText.text = string.Empty;
        messageField.text = string.Empty;
        messageField.Select();
    }

    public void OnSend()
    {
        statusText.text = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("report_sending");
        GameService.Instance.Player_SendReport(source.ToString(), messageField.text, logs, (request, response) =>
        {
            Debug.Log("Report sent from " + source);
            Close();
        }, onFinally: request =>
        {
            statusText.text = string.Empty;
        });
    }
}
