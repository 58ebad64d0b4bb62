using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's map page: the player's id, the battle buttons, the quest slots and the support-reply badge.
/// </summary>
public class MapPage : MonoBehaviour, IPage
{
    public Transform scalableBack;
    public Text playerText;
    public GameObject supportReplySign;
    public Text supportReplySignText;

    public void Init()
    {
        playerText.text = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("player_id") + " " + SingletonMonoBehaviour<Cache>.Instance.State.playerId;
    }

    public Transform GetScalableBack()
    {
        return scalableBack;
    }

    /// <summary>
    /// Shows the page anew; the support-reply badge asks the support desk again.
    /// </summary>
    public void Start()
    {
        Init();
        SingletonMonoBehaviour<HelpshiftService>.Instance.GetNotificationCount(UpdateSupportReplyNitifications);
    }

    public void UpdateSupportReplyNitifications(int count)
    {
        supportReplySign.SetActive(count > 0);
        supportReplySignText.text = count.ToString();
    }

    /// <summary>
    /// Starts a live battle of that type, as the page's battle button does: the game server gives the battle, the battle
    /// server's first message on the join_battle socket becomes the join_battle response and the Battle scene loads.
    /// </summary>
    public void StartBattle(BattleType type)
    {
        SceneBridge.battleType = type;
        SingletonMonoBehaviour<GameService>.Instance.JoinBattle(type, (httpRequest, jResponse) =>
        {
            SingletonMonoBehaviour<Player>.Instance.state.battleServiceInfo = new Player.BattleServiceInfo
            {
                battleId = jResponse["battle_id"].Value<string>(),
                battleToken = jResponse["battle_token"].Value<string>(),
                battleServerUrl = jResponse["battle_server_url"].Value<string>()
            };
            SingletonMonoBehaviour<Loader>.Instance.SetSceneData("Battle", JoinBattle);
            SingletonMonoBehaviour<Loader>.Instance.LoadScene("Battle", 0f, 1f);
        });
    }

    private static WebSocketPipe battlePipe;

    /// <summary>
    /// Opens the join_battle socket of the battle in Player.state (a reload joins the same battle with the same token) and
    /// waits for its first message.
    /// </summary>
    private static IEnumerator JoinBattle(bool reload)
    {
        Player.BattleServiceInfo info = SingletonMonoBehaviour<Player>.Instance.state.battleServiceInfo;
        if (battlePipe != null)
        {
            battlePipe.Close(true);
        }
        WebSocketPipe pipe = battlePipe = new WebSocketPipe(string.Format("{0}?battle_id={1}&token={2}", info.battleServerUrl, Uri.EscapeDataString(info.battleId), Uri.EscapeDataString(info.battleToken)));
        Loader.JsonResponse response = null;
        pipe.OnMessageSuccess = (p, jMessage) => { response = new Loader.JsonResponse { jSuccess = jMessage }; p.ClearCallbacks(); };
        pipe.OnMessageError = (p, jMessage) => { response = new Loader.JsonResponse { jError = jMessage }; p.ClearCallbacks(); return true; };
        pipe.CreateAndOpen();
        while (response == null)
        {
            yield return null;
        }
        SingletonMonoBehaviour<Loader>.Instance.AddWebSocketPipe("join_battle", pipe);
        SingletonMonoBehaviour<Loader>.Instance.AddJsonResponse("join_battle", response);
    }
}
