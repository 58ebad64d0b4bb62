using GooglePlayGames;

/// <summary>
/// Signs the player out of the social platforms. Reset drops the sessions of the account being
/// left (Facebook); LogOut also signs out of the platform game service and forgets the cached
/// credentials, so the next player starts with none.
/// </summary>
public static class SocialServices
{
    public static void Reset()
    {
        if (SingletonMonoBehaviour<FacebookAdapter>.DoesInstanceExist() && SingletonMonoBehaviour<FacebookAdapter>.Instance.IsLogged)
        {
            SingletonMonoBehaviour<FacebookAdapter>.Instance.Request(FacebookRequestId.PLAYER_LOGOUT, null);
        }
    }

    public static void LogOut()
    {
        Reset();
        PlayGamesPlatform.Instance.SignOut();
        SingletonMonoBehaviour<Cache>.Instance.State.accessType = "unknown";
        SingletonMonoBehaviour<Cache>.Instance.State.accessId = null;
        SingletonMonoBehaviour<Cache>.Instance.State.facebookLogged = false;
        SingletonMonoBehaviour<Cache>.Instance.Save();
    }
}
