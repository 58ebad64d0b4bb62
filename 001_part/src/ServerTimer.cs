using System;

/// <summary>
/// The game server's clock, as the client keeps it in step.
/// </summary>
public class ServerTimer : SingletonMonoBehaviour<ServerTimer>
{
    public DateTime CurrentTime
    {
        get { throw new NotImplementedException(); }
    }
}
