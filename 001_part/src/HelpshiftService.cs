using System;

/// <summary>
/// The Helpshift support desk: the count of unread support replies and the FAQ.
/// </summary>
public class HelpshiftService : SingletonMonoBehaviour<HelpshiftService>
{
    public void GetNotificationCount(Action<int> callback)
    {
        throw new NotImplementedException();
    }

    public void OnShowFAQsClick()
    {
        throw new NotImplementedException();
    }
}
