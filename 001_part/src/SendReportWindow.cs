using System;

public class SendReportWindow : Window
{
    public void Init(SendReportContent content, SendReportSource source)
    {
        throw new NotImplementedException();
    }
}
