using System;
using UnityEngine.UI;

/// <summary>
/// Tells that the battle server no longer has the player's battle; its OK button, while interactable, does what
/// Battle set in doOnOk (asking for the last battle's result).
/// </summary>
public class NoBattleMasterWindow : Window
{
    public Action doOnOk;
    public Button okButton;
    public Text messageText;

    public override void OnOpen()
    {
        base.OnOpen();
        ChildParts.Ensure(this, ref messageText, "Message");
        messageText.text = ChildParts.Localize("no_battle_master", "The battle is over. Tap OK to see its result.");
        okButton.interactable = true;
    }

    public void OnOk()
    {
        if (okButton.interactable && doOnOk != null)
        {
            doOnOk();
        }
    }
}
