using System;

/// <summary>
/// The texts of the current language, looked up by key.
/// </summary>
public class LocalizedStrings : SingletonMonoBehaviour<LocalizedStrings>
{
    public string GetLocalizedString(string key)
    {
        throw new NotImplementedException();
    }
}
