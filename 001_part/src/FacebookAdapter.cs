using System;
using System.Collections.Generic;

/// <summary>
/// The game's Facebook wrapper: it runs requests and passes their results to the subscribers.
/// </summary>
public class FacebookAdapter : SingletonMonoBehaviour<FacebookAdapter>
{
    public bool IsLogged { get; set; }

    public void Request(FacebookRequestId id, List<object> args)
    {
        throw new NotImplementedException();
    }

    public void Subscribe(FacebookEventSubscribe subscription)
    {
        throw new NotImplementedException();
    }

    public void Unsubscribe(object requester)
    {
        throw new NotImplementedException();
    }
}
