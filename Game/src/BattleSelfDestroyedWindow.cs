using System;
using UnityEngine.UI;

/// <summary>
/// Tells that the battle destroyed itself (no opponent joined in time); its OK button does what Battle set in doOnOk.
/// </summary>
public class BattleSelfDestroyedWindow : Window
{
    public Action doOnOk;
    public Text messageText;

    public override void OnOpen()
    {
        base.OnOpen();
        ChildParts.Ensure(this, ref messageText, "Message");
        messageText.text = ChildParts.Localize("battle_self_destroyed", "No opponent joined in time, so the battle was closed.");
    }

    public void OnOk()
    {
        if (doOnOk != null)
        {
            doOnOk();
        }
    }
}
