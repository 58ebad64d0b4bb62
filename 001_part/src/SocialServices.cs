using System;

/// <summary>
/// Signs the player out of the social platforms.
/// </summary>
public static class SocialServices
{
    public static void Reset()
    {
        throw new NotImplementedException();
    }

    public static void LogOut()
    {
        throw new NotImplementedException();
    }
}
