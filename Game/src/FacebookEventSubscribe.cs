using System;

/// <summary>
/// A subscription to one kind of FacebookAdapter result; the adapter calls action with the result's values.
/// </summary>
public class FacebookEventSubscribe
{
    public Delegate action;
    public FacebookResponseId id;
    public object requester;
}
