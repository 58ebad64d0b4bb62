using System;
using UnityEngine.UI;

/// <summary>
/// Tells that the battle was ended by fair play; its OK button does what Battle set in doOnOk.
/// </summary>
public class BattleAdminDestroyedWindow : Window
{
    public Action doOnOk;
    public Text messageText;

    public override void OnOpen()
    {
        base.OnOpen();
        ChildParts.Ensure(this, ref messageText, "Message");
        messageText.text = ChildParts.Localize("battle_admin_destroyed", "The battle was ended by fair play.");
    }

    public void OnOk()
    {
        if (doOnOk != null)
        {
            doOnOk();
        }
    }
}
