using System;
using UnityEngine;

/// <summary>
/// The game server's clock, as the client keeps it in step.
/// </summary>
public class ServerTimer : SingletonMonoBehaviour<ServerTimer>
{
    DateTime serverTime = DateTime.UtcNow;
    float syncedAt;

    /// <summary>
    /// The server's time now: the last time it sent, plus the real time since.
    /// </summary>
    public DateTime CurrentTime
    {
        get { return serverTime.AddSeconds(Time.realtimeSinceStartup - syncedAt); }
    }

    /// <summary>
    /// Takes the time that the server sent with its answer.
    /// </summary>
    public void Sync(DateTime time)
    {
        serverTime = time.ToUniversalTime();
        syncedAt = Time.realtimeSinceStartup;
    }
}
