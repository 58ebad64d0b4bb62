using System;
using Helpshift;

/// <summary>
/// The Helpshift support desk: the count of unread support replies and the FAQ. The player is
/// known to the desk by the cached player id.
/// </summary>
public class HelpshiftService : SingletonMonoBehaviour<HelpshiftService>
{
    public string apiKey = "";
    public string domainName = "support.example";
    public string appId = "";

    protected override void Awake()
    {
        base.Awake();
        HelpshiftSdk.getInstance().install(apiKey, domainName, appId);
    }

    public void GetNotificationCount(Action<int> callback)
    {
        HelpshiftSdk.getInstance().login(SingletonMonoBehaviour<Cache>.Instance.State.playerId);
        HelpshiftSdk.getInstance().requestUnreadMessagesCount(callback);
    }

    public void OnShowFAQsClick()
    {
        HelpshiftSdk.getInstance().showFAQs();
    }
}
