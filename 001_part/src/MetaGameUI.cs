using System;

/// <summary>
/// The main menu's top bar and menu buttons.
/// </summary>
public class MetaGameUI : SingletonMonoBehaviour<MetaGameUI>
{
    public void UpdateMenu()
    {
        throw new NotImplementedException();
    }
}
