using UnityEngine.UI;

/// <summary>
/// Tells that the battle's connection is lost. Its OK reconnects: the battle is reloaded and rejoined, or, once the
/// end window is up (EndBattleWindowCase), the end window closes and the player leaves the battle.
/// </summary>
public class NoInternetConnectionWindow : Window
{
    public Text messageText;

    public bool EndBattleWindowCase { get; set; }

    public override void OnOpen()
    {
        base.OnOpen();
        ChildParts.Ensure(this, ref messageText, "Message");
        messageText.text = ChildParts.Localize("no_internet_connection", "No connection to the battle. Tap OK to reconnect.");
    }

    public void OnOk()
    {
        Close();
        if (!SingletonMonoBehaviour<Battle>.DoesInstanceExist())
        {
            return;
        }
        if (EndBattleWindowCase)
        {
            SingletonMonoBehaviour<Battle>.Instance.OnNoInternetInCaseOfEndBattleWindow(null);
        }
        else
        {
            SingletonMonoBehaviour<Battle>.Instance.CleanAndReloadBattle(null);
        }
    }
}
