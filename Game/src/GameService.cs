/*
 * Wraps each game-server action in a JSON POST to ServerUrl plus "/api/" plus the action name,
 * sent through Send. OnAnswer then sorts the reply into four outcomes: a reply with error_code
 * goes to onError, a successful JSON reply goes to onSuccess, and anything else goes to
 * onHttpError or is logged. onFinally runs after the sorting. The named methods only build the
 * parameter object for their action and pass every callback through unchanged.
 */
using System;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The game server's HTTP API: each call reports success, a server error, an HTTP failure and its end through callbacks.
/// </summary>
public class GameService : SingletonMonoBehaviour<GameService>
{
    /// <summary>
    /// The game server's address, from the setting GAME_SERVER_URL (default: the stand-in on this machine).
    /// </summary>
    public static string ServerUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:5080";

    /// <summary>
    /// Posts the parameters and the player's id to the server's action. An answer with an error_code goes to onError,
    /// which returns true when it handled the error; a failed request or an answer that isn't JSON goes to onHttpError,
    /// whose last argument tells whether the answer came and only its JSON failed.
    /// </summary>
    public void Send(string action, JObject parameters, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        var httpRequest = new HttpRequest();
        // A null parameters becomes an empty object. Otherwise the caller's own JObject is sent,
        // and it may gain a player_id here.
        var body = parameters ?? new JObject();
        // player_id is added only when the caller did not set it and a Cache instance exists;
        // otherwise the body goes without it.
        if (body["player_id"] == null && Cache.DoesInstanceExist())
        {
            body["player_id"] = Cache.Instance.State.playerId;
        }
        // TrimEnd removes trailing slashes from the base, so a base ending in "/" still yields a
        // single slash before "api".
        var request = new HTTPRequest(new Uri(ServerUrl.TrimEnd('/') + "/api/" + action), HTTPMethods.Post, (req, resp) =>
        {
            // The try/finally makes onFinally run even when OnAnswer or one of the caller's
            // callbacks throws.
            try
            {
                OnAnswer(action, httpRequest, req, resp, onSuccess, onError, onHttpError);
            }
            finally
            {
                if (onFinally != null)
                {
                    onFinally(httpRequest);
                }
            }
        });
        request.AddHeader("Content-Type", "application/json");
        // The body is compact UTF-8 JSON, matching the Content-Type header set above.
        request.RawData = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
        // The request is asynchronous: Send returns at once, and the callbacks run later when the
        // answer or failure arrives.
        request.Send();
    }

    static void OnAnswer(string action, HttpRequest httpRequest, HTTPRequest req, HTTPResponse resp, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError)
    {
        // json stays null when there is no response or when the body is not a JSON object.
        JObject json = null;
        if (resp != null)
        {
            try
            {
                // JObject.Parse throws a JsonReaderException, which is a JsonException, for text
                // that is not a JSON object. That exception is swallowed so the reply falls
                // through to the HTTP-error branch.
                json = JObject.Parse(resp.DataAsText);
            }
            catch (JsonException)
            {
            }
        }
        // error_code is checked before the HTTP status, so a server error reply goes to onError
        // even when its status is not a success.
        if (json != null && json["error_code"] != null)
        {
            // The error is logged unless onError exists and returns true, meaning it handled the
            // error itself.
            if (onError == null || !onError(httpRequest, json))
            {
                Debug.LogError("SERVER_ERROR_" + action + "_" + json["error_code"] + "_" + json["error_message"]);
            }
        }
        else if (json != null && resp.IsSuccess)
        {
            // A successful reply with no onSuccess is dropped without logging.
            if (onSuccess != null)
            {
                onSuccess(httpRequest, json);
            }
        }
        else if (onHttpError != null)
        {
            // The flag is true only when a success status came back but its body was not a JSON
            // object. It is false for no response, or for a non-success status without error_code,
            // even when the body parsed.
            onHttpError(httpRequest, req, resp, resp != null && resp.IsSuccess);
        }
        else
        {
            // The log line names the status code when a response exists, else the request's
            // exception message, else "no answer".
            Debug.LogError("HTTP_ERROR_" + action + "_" + (resp != null ? resp.StatusCode.ToString() : req.Exception != null ? req.Exception.Message : "no answer"));
        }
    }

    public void GetLastBattleInfo(Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        // Passing null parameters means the body carries only player_id, when one is known.
        Send("battle/last_info", null, onSuccess, onError, onHttpError, onFinally);
    }

    public void Shop_PurchaiseGems(string receipt, string transactionId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        // The store receipt and its transaction id travel together under the keys receipt and
        // transaction_id; the sale and restore calls below send the same shape.
        Send("shop/purchase_gems", new JObject { ["receipt"] = receipt, ["transaction_id"] = transactionId }, onSuccess, onError, onHttpError, onFinally);
    }

    public void Shop_PurchaiseSale(string receipt, string transactionId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        Send("shop/purchase_sale", new JObject { ["receipt"] = receipt, ["transaction_id"] = transactionId }, onSuccess, onError, onHttpError, onFinally);
    }

    public void Shop_RestorePurchase(string receipt, string transactionId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        Send("shop/restore_purchase", new JObject { ["receipt"] = receipt, ["transaction_id"] = transactionId }, onSuccess, onError, onHttpError, onFinally);
    }

    public void Player_BindCredentials(string accessType, string accessId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        // Binds an external login to the player, with the access type and id sent as given.
        Send("player/bind_credentials", new JObject { ["access_type"] = accessType, ["access_id"] = accessId }, onSuccess, onError, onHttpError, onFinally);
    }

    public void Quests_GetReward(int slotId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        // The quest calls identify the quest only by slot_id; the four of them differ only in the
        // action path.
        Send("quests/get_reward", new JObject { ["slot_id"] = slotId }, onSuccess, onError, onHttpError, onFinally);
    }

    public void Quests_Change(int slotId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        Send("quests/change", new JObject { ["slot_id"] = slotId }, onSuccess, onError, onHttpError, onFinally);
    }

    public void Quests_CheatComplete(int slotId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        Send("quests/cheat_complete", new JObject { ["slot_id"] = slotId }, onSuccess, onError, onHttpError, onFinally);
    }

    public void Quests_GetNew(int slotId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        Send("quests/get_new", new JObject { ["slot_id"] = slotId }, onSuccess, onError, onHttpError, onFinally);
    }

    public void Player_GetState(Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        Send("player/get_state", null, onSuccess, onError, onHttpError, onFinally);
    }

    public void Player_SendReport(string source, string message, string logs, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        Send("player/send_report", new JObject { ["source"] = source, ["message"] = message, ["logs"] = logs }, onSuccess, onError, onHttpError, onFinally);
    }

    public void JoinBattle(BattleType battleType, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        // The battle type is sent as its integer enum value.
        Send("battle/join", new JObject { ["battle_type"] = (int)battleType }, onSuccess, onError, onHttpError, onFinally);
    }

    public void GetReplay(string battleId, Action<HttpRequest, JObject> onSuccess, Func<HttpRequest, JObject, bool> onError = null, Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError = null, Action<HttpRequest> onFinally = null)
    {
        // The replay is requested by the battle id string.
        Send("battle/replay", new JObject { ["battle_id"] = battleId }, onSuccess, onError, onHttpError, onFinally);
    }
}
