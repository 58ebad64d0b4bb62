using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// Logs the player in to the game server with an account, or registers a new one.
/// </summary>
public class LoginService : SingletonMonoBehaviour<LoginService>
{
    public void LoginPlayer(string accessId, string accessType, Action<HttpRequest, JObject> onLogin, Func<HttpRequest, JObject, bool> onError)
    {
        throw new NotImplementedException();
    }

    public void RegisterPlayer(string accessType, string accessId, Action<HttpRequest, JObject> onRegister)
    {
        throw new NotImplementedException();
    }
}
