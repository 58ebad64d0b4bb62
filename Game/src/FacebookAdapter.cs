/*
 * Sends login, logout and avatar-download requests from Request to the Facebook SDK or a
 * coroutine, then hands each outcome to the delegates registered through Subscribe, picking them
 * by response id in Raise. IsLogged is the shared state: it is set again after every login attempt
 * and every logout, before the event is raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The game's Facebook wrapper: it runs requests and passes their results to the subscribers.
/// A login or logout reports PLAYER_LOGIN_UPDATED(bool logged); a loaded avatar reports
/// FRIENDS_AVATAR_UPDATED(string url, Sprite avatar).
/// </summary>
public class FacebookAdapter : SingletonMonoBehaviour<FacebookAdapter>
{
    static readonly List<string> readPermissions = new List<string> { "public_profile", "user_friends" };

    /// <summary>
    /// Duplicates are kept, so a subscription added twice is called twice for each matching result.
    /// </summary>
    readonly List<FacebookEventSubscribe> subscriptions = new List<FacebookEventSubscribe>();

    public bool IsLogged { get; set; }

    public void Request(FacebookRequestId id, List<object> args)
    {
        switch (id)
        {
            case FacebookRequestId.PLAYER_LOGIN:
                FB.LogInWithReadPermissions(readPermissions, result =>
                {
                    if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
                        Debug.Log("Facebook login failed: " + (result.Cancelled ? "cancelled" : result.Error));
                    // IsLogged is read back from the SDK even after a cancel or error, so
                    // subscribers always receive the login event with whatever state the SDK
                    // reports.
                    IsLogged = FB.IsLoggedIn;
                    Raise(FacebookResponseId.PLAYER_LOGIN_UPDATED, IsLogged);
                });
                break;
            case FacebookRequestId.PLAYER_LOGOUT:
                FB.LogOut();
                IsLogged = false;
                Raise(FacebookResponseId.PLAYER_LOGIN_UPDATED, IsLogged);
                break;
            case FacebookRequestId.LoadAvatar:
                // args must hold the avatar url string as its first element; a null or empty list
                // throws here.
                StartCoroutine(LoadAvatar((string)args[0]));
                break;
        }
    }

    IEnumerator LoadAvatar(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Avatar " + url + " not loaded: " + www.error);
            yield break;
        }
        // The url comes first so a subscriber can match the sprite to the avatar it asked for.
        Raise(FacebookResponseId.FRIENDS_AVATAR_UPDATED, url, new Sprite { name = url });
    }

    public void Subscribe(FacebookEventSubscribe subscription)
    {
        subscriptions.Add(subscription);
    }

    public void Unsubscribe(object requester)
    {
        // Removes every subscription of that requester, compared by reference, whatever its
        // response id.
        subscriptions.RemoveAll(s => s.requester == requester);
    }

    void Raise(FacebookResponseId id, params object[] values)
    {
        // FindAll returns a new list, so a callback may subscribe or unsubscribe without
        // disturbing this loop.
        foreach (FacebookEventSubscribe subscription in subscriptions.FindAll(s => s.id == id))
        {
            // A destroyed subscriber (a closed scene's window) gets nothing.
            if (subscription.requester is UnityEngine.Object && (UnityEngine.Object)subscription.requester == null) continue;
            // The action's parameters must match the raised values in count and type (bool for
            // login, string and Sprite for avatars), or DynamicInvoke throws.
            subscription.action.DynamicInvoke(values);
        }
    }
}
