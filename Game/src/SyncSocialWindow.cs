using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks whether to switch to the account already bound to the social credentials: it names that
/// account's nickname and level; accepting logs in to it and reloads the meta game, declining keeps
/// the current player.
/// </summary>
public class SyncSocialWindow : Window
{
    public Localizator accountText;

    string accessId;
    string accessType;

    public void Init(string oldNickname, int oldLevel, string accessId, string accessType)
    {
        this.accessId = accessId;
        this.accessType = accessType;
        accountText.key = "sync_social_account";
        accountText.Localize(oldNickname, oldLevel);
    }

    public void OnAccept()
    {
        SocialServices.Reset();
        SingletonMonoBehaviour<Player>.Instance.foundCards.Clear();
        SceneBridge.PreviousScene = Scene.MetaGame;
        LoginService.Instance.LoginPlayer(accessId, accessType, SingletonMonoBehaviour<App>.Instance.OnLogin, SingletonMonoBehaviour<App>.Instance.OnErrorLoginInCaseOfSocial);
        Close();
    }

    public void OnDecline()
    {
        Close();
    }
}
