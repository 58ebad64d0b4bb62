using System;
using BestHTTP;
using Newtonsoft.Json.Linq;

/// <summary>
/// The game server's HTTP API: each call reports success, a server error, an HTTP failure and its end through callbacks.
/// </summary>
public class GameService : SingletonMonoBehaviour<GameService>
{
    public void GetLastBattleInfo(Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        throw new NotImplementedException();
    }

    public void Shop_PurchaiseGems(string receipt, string transactionId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        throw new NotImplementedException();
    }

    public void Shop_PurchaiseSale(string receipt, string transactionId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        throw new NotImplementedException();
    }

    public void Shop_RestorePurchase(string receipt, string transactionId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        throw new NotImplementedException();
    }

    public void Player_BindCredentials(string accessType, string accessId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        throw new NotImplementedException();
    }
}
