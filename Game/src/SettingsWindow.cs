/*
 * Drives the settings popup: it mirrors saved options (language, music, sound, game-service and
 * Facebook connection) into button sprites and localized labels, and writes the user's changes
 * back to Cache or the Player cache. OnOpen rebuilds the whole view from those singletons each
 * time, and it is called again after a successful credential bind to refresh the view.
 * Game-service login runs OnSocialAuth, then Social.localUser.Authenticate, then OnConnectSocial.
 * That last step either binds the platform id to the current player, logs in as a different
 * player, or signs out. App.accessType, accessId and acceptSync hold the result of one attempt and
 * are cleared on every open. Facebook state arrives through the PLAYER_LOGIN_UPDATED subscription
 * made in Awake.
 */
using UnityEngine;
using System;
using System.Xml;
using UI;
using Audio;
using System.Collections.Generic;
using UnityEngine.UI;
using Balancing;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

public class SettingsWindow : Window
{
    public GameObject newGameButton;      
    public GameObject rateGameButton;
    public TouchButton gameServiceButton;
    public GameObject googlePlayTitle;
    public GameObject googlePlayButton;
    public GameObject gameCenterLabel;
    public Localizator gameServiceConnectedText;
    public GameObject facebookLeaderboardButton;
    public Localizator facebookConnectedText;
    public GameObject facebookConnectedTitleText;
    public TouchButton facebookButton;
    public TouchButton RussianLanguage;
    public TouchButton EnglishLanguage;
    public TouchButton GermanLanguage;
    public Image musicImage;
    public Image soundImage;

    public Sprite grayButtonSprite;
    public Sprite blueButtonSprite;
    public Sprite greenButtonSprite;
    public Sprite redButtonSprite;
    public Text playerIdText;
    public Text buildVersionText;
    public Localizator isSoundOnText;
    public Localizator isMusicOnText;
    public GameObject writeToSupportButton;
    public GameObject supportReplySing;
    public Text supportReplySignText;

    public override void OnOpen()
    {
        base.OnOpen();
        SingletonMonoBehaviour<AudioService>.Instance.Play("show_popup");
        // The button of the current language is disabled so it cannot be picked again. If the
        // saved language is none of the three, the buttons keep whatever state they already had.
        if(SingletonMonoBehaviour<Cache>.Instance.Language == SystemLanguage.Russian)
        {
            SetLangButtonEnabled(RussianLanguage, false);
            SetLangButtonEnabled(EnglishLanguage, true);
            SetLangButtonEnabled(GermanLanguage, true);
        }
        else if (SingletonMonoBehaviour<Cache>.Instance.Language == SystemLanguage.English)
        {
            SetLangButtonEnabled(RussianLanguage, true);
            SetLangButtonEnabled(EnglishLanguage, false);
            SetLangButtonEnabled(GermanLanguage, true);
        }
        else if (SingletonMonoBehaviour<Cache>.Instance.Language == SystemLanguage.German)
        {
            SetLangButtonEnabled(RussianLanguage, true);
            SetLangButtonEnabled(EnglishLanguage, true);
            SetLangButtonEnabled(GermanLanguage, false);
        }

        bool isConnected = IsSocialConnected();

        // Once connected, the game-service button cannot be pressed again; a red, pressable button
        // means a login can still be started.
        gameServiceButton.Interactable = !isConnected;
        gameServiceButton.GetComponent<Image>().sprite = isConnected ? greenButtonSprite : redButtonSprite;
        gameServiceConnectedText.key =  isConnected ? "connected" : "disconnected";
        gameServiceConnectedText.Localize();

        // Reuses the Facebook callback to paint the current login state; this also writes that
        // state into Cache and saves it.
        FacebookLogin(SingletonMonoBehaviour<FacebookAdapter>.Instance.IsLogged);

        musicImage.sprite = SingletonMonoBehaviour<Player>.Instance.cache.isMusicOn ? greenButtonSprite : redButtonSprite;
        isMusicOnText.key = SingletonMonoBehaviour<Player>.Instance.cache.isMusicOn ? "on" : "off";
        isMusicOnText.Localize();

        soundImage.sprite = SingletonMonoBehaviour<Player>.Instance.cache.isSoundOn ? greenButtonSprite : redButtonSprite;
        isSoundOnText.key = SingletonMonoBehaviour<Player>.Instance.cache.isSoundOn ? "on" : "off";
        isSoundOnText.Localize();

        SingletonMonoBehaviour<AudioService>.Instance.LoadSettings();
        SingletonMonoBehaviour<AudioService>.Instance.SwitchSnapshot("Options");

        // Clears the previous login attempt so OnConnectSocial starts from empty App fields.
        SingletonMonoBehaviour<App>.Instance.accessType = null;
        SingletonMonoBehaviour<App>.Instance.accessId = null;
        SingletonMonoBehaviour<App>.Instance.acceptSync = false;

        // The player id label is plain Text, not a Localizator, so it is built here from a
        // localized prefix plus the id; SetLanguage rebuilds it the same way.
        playerIdText.text = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("player_id") + " " + SingletonMonoBehaviour<Cache>.Instance.State.playerId;
        buildVersionText.text = SingletonMonoBehaviour<App>.Instance.VersionFullString;

        // update support replies notification state
        SingletonMonoBehaviour<HelpshiftService>.Instance.GetNotificationCount(UpdateSupportReplyNitifications);

        // Both buttons are hidden on every open, whatever their state in the scene.
        newGameButton.SetActive(false);
        rateGameButton.SetActive(false);
    }

    /// <summary>
    /// Shows the reply badge only for a positive count; for zero or less it is hidden and the old
    /// text is left as it was. The same count is passed to MapPage when a Pages instance exists, so
    /// the map's badge stays in step.
    /// </summary>
    public void UpdateSupportReplyNitifications(int count)
    {
        supportReplySing.SetActive(count > 0);
        if (count > 0)
        {
            supportReplySignText.text = count.ToString();
        }
        
        if(SingletonMonoBehaviour<Pages>.DoesInstanceExist())
        {
            SingletonMonoBehaviour<Pages>.Instance.GetPage<MapPage>().UpdateSupportReplyNitifications(count);
        }
    }

    /// <summary>
    /// Unity sends this when the app gains or loses focus; on regaining focus the reply count is
    /// fetched again, since replies may have arrived in the background.
    /// </summary>
    public void OnApplicationFocus (bool focus) 
    {
        if (focus)
        {
            SingletonMonoBehaviour<HelpshiftService>.Instance.GetNotificationCount(UpdateSupportReplyNitifications);
        }
    }

    /// <summary>
    /// True only when all three checks pass: the cached accessType matches the running platform
    /// ("android" or "ios"), the cached accessId is not empty, and the platform user is
    /// authenticated. For example, on Android with a cached type of "ios" the result is false. On
    /// any other platform the result is always false.
    /// </summary>
    public static bool IsSocialConnected()
    {
        bool isConnected = true;
        if (Application.platform == RuntimePlatform.Android)
        {
            isConnected &= SingletonMonoBehaviour<Cache>.Instance.State.accessType == "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            isConnected &= SingletonMonoBehaviour<Cache>.Instance.State.accessType == "ios";
        }
        else
        {
            isConnected = false;
        }
        isConnected &= !string.IsNullOrEmpty(SingletonMonoBehaviour<Cache>.Instance.State.accessId);
        isConnected &= Social.localUser.authenticated;

        return isConnected;
    }

    /// <summary>
    /// Called directly from OnOpen and as the PLAYER_LOGIN_UPDATED handler. It re-enables the
    /// button that PlayerClickFacebookButton disabled, and saves the flag into Cache.
    /// </summary>
    void FacebookLogin(bool success)
    {
        facebookButton.Interactable = true;
        facebookButton.GetComponent<Image>().sprite = success ? greenButtonSprite : redButtonSprite;
        facebookConnectedText.key = success ? "connected" : "disconnected";
        facebookConnectedText.Localize();
        SingletonMonoBehaviour<Cache>.Instance.State.facebookLogged = success;
        SingletonMonoBehaviour<Cache>.Instance.Save();
    }

    public void PlayerClickFacebookButton()
    {
        // The button stays disabled until the adapter reports back through FacebookLogin, which
        // blocks repeated requests. The same button logs in or out, depending on the current
        // state.
        facebookButton.Interactable = false;
        FacebookRequestId id = SingletonMonoBehaviour<FacebookAdapter>.Instance.IsLogged ? FacebookRequestId.PLAYER_LOGOUT : FacebookRequestId.PLAYER_LOGIN;
        SingletonMonoBehaviour<FacebookAdapter>.Instance.Request(id, null);
    }

    public override void Awake()
    {
        base.Awake();
        // Gray and disabled until OnOpen works out the real connection state.
        gameServiceButton.Interactable = false;
        gameServiceButton.GetComponent<Image>().sprite = grayButtonSprite;
        SingletonMonoBehaviour<FacebookAdapter>.Instance.Subscribe(new FacebookEventSubscribe
        {
            action = FacebookLogin,
            id = FacebookResponseId.PLAYER_LOGIN_UPDATED,
            requester = this
        });

        // The Google Play controls are shown and the Game Center label hidden on every platform.
        googlePlayTitle.SetActive(true);
        googlePlayButton.SetActive(true);
        gameCenterLabel.SetActive(false);
    }

    public void OnSocialAuth()
    {
        Debug.Log("OnSocialAuth()");
        if (!Social.localUser.authenticated)
        {
            Debug.Log("not authenticated");
            // The waiting overlay is hidden by OnConnectSocial when authentication finishes. When
            // the user is already authenticated, the overlay is never shown and the same handler
            // runs at once with success.
            SingletonMonoBehaviour<WaitingHaze>.Instance.Show(true);
            Social.localUser.Authenticate(OnConnectSocial);
        }
        else
        {
            Debug.Log("authenticated");
            OnConnectSocial(true);
        }
    }

    /// <summary>
    /// The finish callback runs only when an authentication is actually started; if the user is
    /// already authenticated, neither OnConnectSocial nor authenticateSocialFinish is called.
    /// </summary>
    public void AuthenticateSocial(Action<bool> authenticateSocialFinish)
    {
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate((result) =>
            {
                OnConnectSocial(result);
                authenticateSocialFinish(result);
            });
        }
    }

    private void OnConnectSocial(bool success)
    {
        Debug.Log("OnConnectSocial_" + success);  
        Debug.Log("Authenticated_" + Social.localUser.authenticated);
        Debug.Log("localUserId_" + Social.localUser.id);
        Debug.Log("localUserState_" + Social.localUser.state);

        // Hidden on every path, including the direct call from OnSocialAuth where the overlay was
        // never shown.
        SingletonMonoBehaviour<WaitingHaze>.Instance.Hide();

        if (Application.platform == RuntimePlatform.Android)
        {
            SingletonMonoBehaviour<App>.Instance.accessType = "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            SingletonMonoBehaviour<App>.Instance.accessType = "ios";
        }
        else
        {
            // On platforms other than Android and iOS the attempt is treated as failed, so it
            // takes the discard branch below.
            SingletonMonoBehaviour<App>.Instance.accessType = "unknown";
            success = false;
        }

        // A successful callback alone is not enough: the platform user must also be Online.
        if (success && Social.localUser.state == UserState.Online)
        {
            SingletonMonoBehaviour<Analytics>.Instance.LogEvent(AnalyticsEvent.SocialLoginAccept, new Dictionary<string, object> { { "SocialNet", SingletonMonoBehaviour<App>.Instance.accessType } });

            SingletonMonoBehaviour<App>.Instance.accessId = Social.localUser.id;
            SingletonMonoBehaviour<App>.Instance.acceptSync = true;
            Debug.Log("success_" + SingletonMonoBehaviour<App>.Instance.accessId);
            // A cached type of "unknown" means the current player has no platform credentials yet,
            // so this id is bound to it on the server. A different cached id means another
            // account, so social state and found cards are reset, the scene is set to return to
            // MetaGame, and the player is logged in again under the new id. A matching id needs
            // nothing beyond the App fields set above.
            if (SingletonMonoBehaviour<Cache>.Instance.State.accessType == "unknown")
            {
                GameService.Instance.Player_BindCredentials(SingletonMonoBehaviour<App>.Instance.accessType, SingletonMonoBehaviour<App>.Instance.accessId, OnSuccessfulBindingPlayer);
            }
            else if (SingletonMonoBehaviour<Cache>.Instance.State.accessId != SingletonMonoBehaviour<App>.Instance.accessId)
            {
                SocialServices.Reset();
                SingletonMonoBehaviour<Player>.Instance.foundCards.Clear();
                SceneBridge.PreviousScene = Scene.MetaGame;
                LoginService.Instance.LoginPlayer(SingletonMonoBehaviour<App>.Instance.accessId, SingletonMonoBehaviour<App>.Instance.accessType, SingletonMonoBehaviour<App>.Instance.OnLogin, SingletonMonoBehaviour<App>.Instance.OnErrorLoginInCaseOfSocial);
                SingletonMonoBehaviour<AudioService>.Instance.Play("music_background_menu");
                Close();
            }
        }
        else
        {
            SingletonMonoBehaviour<Analytics>.Instance.LogEvent(AnalyticsEvent.SocialLoginDiscard, new Dictionary<string, object> { { "SocialNet", SingletonMonoBehaviour<App>.Instance.accessType } });
            // Signs out of Play Games and makes the button red and pressable again, so the user
            // can retry.
            PlayGamesPlatform.Instance.SignOut();
            gameServiceButton.Interactable = true;
            gameServiceButton.GetComponent<Image>().sprite = redButtonSprite;
        }       
    }

    /// <summary>
    /// Server callback for Player_BindCredentials. On success the platform id and type are saved
    /// into Cache, and OnOpen redraws the window, so IsSocialConnected now reports true. On failure
    /// the response carries player_info with a nickname and level. These are passed with the new
    /// credentials to SyncSocialWindow, and the game-service button is made available again.
    /// </summary>
    private void OnSuccessfulBindingPlayer(HttpRequest httpRequest, JObject jResponse)
    {
        bool success = jResponse["success"].Value<bool>();
        if (success)
        {
            SingletonMonoBehaviour<Analytics>.Instance.LogEvent(AnalyticsEvent.SocialLoginAccept, new Dictionary<string, object> { { "SocialNet", SingletonMonoBehaviour<App>.Instance.accessType } });

            SingletonMonoBehaviour<Cache>.Instance.State.accessId = SingletonMonoBehaviour<App>.Instance.accessId;
            SingletonMonoBehaviour<Cache>.Instance.State.accessType = SingletonMonoBehaviour<App>.Instance.accessType;
            SingletonMonoBehaviour<Cache>.Instance.Save();
            OnOpen();
        }
        else
        {
            SyncSocialWindow window = SingletonMonoBehaviour<WindowManager>.Instance.Open<SyncSocialWindow>();
            string oldname = jResponse["player_info"]["nickname"].Value<string>();
            int oldlvl = jResponse["player_info"]["level"].Value<int>();
            window.Init(oldname, oldlvl, SingletonMonoBehaviour<App>.Instance.accessId, SingletonMonoBehaviour<App>.Instance.accessType);
            gameServiceButton.Interactable = true;
            gameServiceButton.GetComponent<Image>().sprite = redButtonSprite;

        }
    }

    void SetLangButtonEnabled(TouchButton langButton, bool enabled)
    {
        langButton.Interactable = enabled;
    }

    /// <summary>
    /// Restarts MapPage and swaps the audio snapshot back from "Options", which OnOpen switched to.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();
        SingletonMonoBehaviour<Pages>.Instance.GetPage<MapPage>().Start();

        SingletonMonoBehaviour<AudioService>.Instance.SwitchSnapshot("StartSnapshot");
    }

    public void KillAll()
    {
        Close();
    }

    public void OnKillAllResponse(XmlNode xnResponse)
    {
   
    }

    public void SendReport()
    {
        // Opens the report window with the current logs, tagged as coming from this window.
        SendReportWindow window = SingletonMonoBehaviour<WindowManager>.Instance.Open<SendReportWindow>();
        window.Init(SendReportContent.CurrentLogs, SendReportSource.SettingsWindow);
    }
	
	/// <summary>
	/// Applies English and disables its button; this matches the button pattern that OnOpen sets
	/// for English.
	/// </summary>
	public void SetEnglishLocalization(){
		SetLanguage(SystemLanguage.English);

        SetLangButtonEnabled(RussianLanguage, true);
        SetLangButtonEnabled(EnglishLanguage, false);
        SetLangButtonEnabled(GermanLanguage, true);
	}

    public void SetGermanLocalization(){
        SetLanguage(SystemLanguage.German);

        SetLangButtonEnabled(RussianLanguage, true);
        SetLangButtonEnabled(EnglishLanguage, true);
        SetLangButtonEnabled(GermanLanguage, false);
    }

	public void SetRussianLocalization(){
		SetLanguage(SystemLanguage.Russian);

        SetLangButtonEnabled(RussianLanguage, false);
        SetLangButtonEnabled(EnglishLanguage, true);
        SetLangButtonEnabled(GermanLanguage, true);
    }
	
	/// <summary>
	/// Saves the language first, so each Localize call reads the new value. Localizators are
	/// gathered from every canvas, including inactive children. A child of a nested canvas is found
	/// through each canvas above it, so it may be localized more than once.
	/// </summary>
	public void SetLanguage(SystemLanguage language){
        SingletonMonoBehaviour<Cache>.Instance.Language = language;
		SingletonMonoBehaviour<Cache>.Instance.Save();

		Canvas[] rootCanvases = GameObject.FindObjectsOfType<Canvas>();
		foreach( Canvas rootCanvas in rootCanvases ){
			Localizator[] localizatedElements = rootCanvas.gameObject.GetComponentsInChildren<Localizator>(true);
			foreach( Localizator localizatedElement in localizatedElements ){
				localizatedElement.Localize();
			}
		}
		// The player id text is rebuilt by hand because it is not a Localizator.
		Utils.localized = false;
        playerIdText.text = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("player_id") + " " + SingletonMonoBehaviour<Cache>.Instance.State.playerId;
	}

    public void OnNewGame()
    {
        // Drops the social login, then registers a fresh player with access type "unknown" and no
        // id; App.OnRegister handles the result.
        SocialServices.LogOut();
        LoginService.Instance.RegisterPlayer("unknown",null,SingletonMonoBehaviour<App>.Instance.OnRegister);
        Close();
    }

    public void OnRateGame()
    {
        SingletonMonoBehaviour<WindowManager>.Instance.Open<RateGameWindow>();
        Close();
    }

    public void OnSwitchMusic()
    {
        // Flips and saves the flag, redraws the sprite and label, then has AudioService reload its
        // settings so the change is heard at once.
        SingletonMonoBehaviour<Player>.Instance.cache.isMusicOn = !SingletonMonoBehaviour<Player>.Instance.cache.isMusicOn;
        SingletonMonoBehaviour<Player>.Instance.SaveCache();

        musicImage.sprite = SingletonMonoBehaviour<Player>.Instance.cache.isMusicOn ? greenButtonSprite : redButtonSprite;
        isMusicOnText.key = SingletonMonoBehaviour<Player>.Instance.cache.isMusicOn ? "on" : "off";
        isMusicOnText.Localize();

        SingletonMonoBehaviour<AudioService>.Instance.LoadSettings();

    }

    public void OnSwitchSound()
    {
        // Same pattern as OnSwitchMusic, applied to the sound flag.
        SingletonMonoBehaviour<Player>.Instance.cache.isSoundOn = !SingletonMonoBehaviour<Player>.Instance.cache.isSoundOn;
        SingletonMonoBehaviour<Player>.Instance.SaveCache();

        soundImage.sprite = SingletonMonoBehaviour<Player>.Instance.cache.isSoundOn ? greenButtonSprite : redButtonSprite;
        isSoundOnText.key = SingletonMonoBehaviour<Player>.Instance.cache.isSoundOn ? "on" : "off";
        isSoundOnText.Localize();

        SingletonMonoBehaviour<AudioService>.Instance.LoadSettings();
    }

    public void OnHelpPressed()
    {
        SingletonMonoBehaviour<HelpshiftService>.Instance.OnShowFAQsClick();
    }

    public void FollowUsOnVk()
    {
        // The link comes from Balance data, not from this class.
        Application.OpenURL(SingletonMonoBehaviour<Balance>.Instance.GetFollowVk());
    }

    public void FollowUsOnFb()
    {
        Application.OpenURL(SingletonMonoBehaviour<Balance>.Instance.GetFollowFb());
    }
}
