using System;
using System.Collections;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.CrashLog;

/// <summary>
/// The application's root: cameras and canvas shared by the scenes, the build version and the current login.
/// </summary>
public class App : SingletonMonoBehaviour<App>
{
    /// <summary>
    /// The crash-log project, from the setting CRASHLOG_PROJECT_ID.
    /// </summary>
    public static string CrashLogProjectId = Environment.GetEnvironmentVariable("CRASHLOG_PROJECT_ID") ?? "game-client";

    public Camera mainCamera;
    public Canvas canvas;
    public string accessType;
    public string accessId;
    public bool acceptSync;

    public string VersionFullString { get; set; }

    /// <summary>
    /// Keeps the log lines for problem reports and starts crash reporting, then logs in with the account saved on the device,
    /// or registers a new player.
    /// </summary>
    void Start()
    {
        Application.logMessageReceived += SendReportWindow.KeepLog;
        SingletonMonoBehaviour<Loader>.Instance.SetSceneData("MetaGame", LoadMetaGameData);
        VersionFullString = typeof(App).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
        SingletonMonoBehaviour<Audio.AudioService>.Instance.Play("music_background_menu");
        Cache.CacheState saved = SingletonMonoBehaviour<Cache>.Instance.State;
        CrashReporting.Init(CrashLogProjectId, VersionFullString, saved.playerId ?? "");
        Debug.Log("Crash reporting started for project " + CrashLogProjectId + ", version " + VersionFullString);
        if (saved.playerId != null)
        {
            accessType = saved.accessType;
            accessId = saved.accessId;
            LoginService.Instance.LoginPlayer(saved.accessId, saved.accessType, OnLogin, OnErrorLoginInCaseOfSocial);
        }
        else
        {
            LoginService.Instance.RegisterPlayer("unknown", null, OnRegister);
        }
    }

    /// <summary>
    /// Fills the player, the cache and the server clock from the login answer and opens the meta game.
    /// </summary>
    public void OnLogin(HttpRequest request, JObject response)
    {
        JObject result = (JObject)response["result"];
        SingletonMonoBehaviour<Player>.Instance.Fill(result);

        Cache cache = SingletonMonoBehaviour<Cache>.Instance;
        cache.State.playerId = result["player_id"].Value<string>();
        cache.State.accessType = result["access_type"].Value<string>();
        cache.State.accessId = result["access_id"].Value<string>();
        cache.Save();

        SingletonMonoBehaviour<ServerTimer>.Instance.Sync(response["server_time"].Value<DateTime>());
        Debug.Log("Logged in as player " + cache.State.playerId);
        SingletonMonoBehaviour<Loader>.Instance.LoadScene("MetaGame", 0f, 1f);
    }

    /// <summary>
    /// The MetaGame scene's data step: back from a battle, the player's state is asked again, so that the meta game shows
    /// what the battle changed. A failed request leaves the values in place.
    /// </summary>
    IEnumerator LoadMetaGameData(bool reload)
    {
        if (!SceneBridge.ReturnedFromBattle)
        {
            yield break;
        }
        SceneBridge.ReturnedFromBattle = false;
        bool answered = false;
        SingletonMonoBehaviour<GameService>.Instance.Player_GetState((request, response) => SingletonMonoBehaviour<Player>.Instance.Fill((JObject)response["result"]), null, null, request => answered = true);
        while (!answered)
        {
            yield return null;
        }
    }

    protected override void OnDestroy()
    {
        Application.logMessageReceived -= SendReportWindow.KeepLog;
        base.OnDestroy();
    }

    /// <summary>
    /// An account that the server refuses gets a new player bound to it; with no account to bind, the error is not handled here.
    /// </summary>
    public bool OnErrorLoginInCaseOfSocial(HttpRequest request, JObject response)
    {
        Debug.LogError("LOGIN_ERROR_" + response["error_code"] + "_" + response["error_message"]);
        if (accessType == null || accessId == null)
        {
            return false;
        }
        LoginService.Instance.RegisterPlayer(accessType, accessId, OnRegister);
        return true;
    }

    /// <summary>
    /// A new player is logged in as its answer says.
    /// </summary>
    public void OnRegister(HttpRequest request, JObject response)
    {
        Debug.Log("Registered player " + response["result"]["player_id"]);
        OnLogin(request, response);
    }
}
