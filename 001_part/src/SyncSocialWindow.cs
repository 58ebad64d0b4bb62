using System;

/// <summary>
/// Asks whether to switch to the account already bound to the social credentials.
/// </summary>
public class SyncSocialWindow : Window
{
    public void Init(string oldNickname, int oldLevel, string accessId, string accessType)
    {
        throw new NotImplementedException();
    }
}
