using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// Logs the player in to the game server with an account, or registers a new one.
/// </summary>
public class LoginService : SingletonMonoBehaviour<LoginService>
{
    public void LoginPlayer(string accessId, string accessType, Action<HttpRequest, JObject> onLogin, Func<HttpRequest, JObject, bool> onError)
    {
        GameService.Instance.Send("login", new JObject { ["access_id"] = accessId, ["access_type"] = accessType, ["player_id"] = null }, onLogin, onError);
    }

    public void RegisterPlayer(string accessType, string accessId, Action<HttpRequest, JObject> onRegister)
    {
        GameService.Instance.Send("register", new JObject { ["access_type"] = accessType, ["access_id"] = accessId, ["player_id"] = null }, onRegister);
    }
}
