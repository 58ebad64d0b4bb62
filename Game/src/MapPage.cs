using System;
using System.Collections;
using System.Collections.Generic;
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
    public GameObject questElementPrefab;
    public Transform questsContainer;
    public List<QuestElement> questElements = new List<QuestElement>();

    readonly HashSet<int> questRequests = new HashSet<int>();

    public void Init()
    {
        playerText.text = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("player_id") + " " + SingletonMonoBehaviour<Cache>.Instance.State.playerId;
    }

    public Transform GetScalableBack()
    {
        return scalableBack;
    }

    /// <summary>
    /// Shows the page anew (the quest slots too); the support-reply badge asks the support desk again.
    /// </summary>
    public void Start()
    {
        Init();
        ShowQuests();
        SingletonMonoBehaviour<HelpshiftService>.Instance.GetNotificationCount(UpdateSupportReplyNitifications);
    }

    public void UpdateSupportReplyNitifications(int count)
    {
        supportReplySign.SetActive(count > 0);
        supportReplySignText.text = count.ToString();
    }

    /// <summary>
    /// One QuestElement per quest slot, in the slots' order; the elements are made once and hooked
    /// to this page's quest requests.
    /// </summary>
    void ShowQuests()
    {
        List<Player.Quest> quests = Player.Instance.quests;
        for (int i = 0; i < quests.Count; ++i)
        {
            while (Player.Instance.cache.questSlotsProgress.Count < quests[i].slotId)
            {
                Player.Instance.cache.questSlotsProgress.Add(0);
            }
            if (i == questElements.Count)
            {
                GameObject spawned = Instantiate(questElementPrefab);
                spawned.transform.SetParent(questsContainer, false);
                spawned.name = "Quest" + quests[i].slotId;
                QuestElement created = spawned.GetComponent<QuestElement>();
                created.onClick = slotId => QuestRequest(slotId, GameService.Instance.Quests_GetReward);
                created.onChangeQuest = slotId => QuestRequest(slotId, GameService.Instance.Quests_Change);
                created.onCheatClick = slotId => QuestRequest(slotId, GameService.Instance.Quests_CheatComplete);
                created.onEmptyQuestUpdate = slotId => QuestRequest(slotId, GameService.Instance.Quests_GetNew);
                questElements.Add(created);
            }
            QuestElement element = questElements[i];
            element.gameObject.SetActive(true);
            if (quests[i].id == null)
            {
                element.InitEmpty(quests[i]);
            }
            else
            {
                element.InitAsQuest(quests[i]);
            }
        }
        for (int i = quests.Count; i < questElements.Count; ++i)
        {
            questElements[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// One request per slot at a time (an empty slot asks every second once its quest is due). The
    /// answer updates the player, then the slot hides; ElementHidden rebuilds it and shows it again.
    /// </summary>
    void QuestRequest(int slotId, Action<int, Action<HttpRequest, JObject>, Func<HttpRequest, JObject, bool>, Action<HttpRequest, BestHTTP.HTTPRequest, BestHTTP.HTTPResponse, bool>, Action<HttpRequest>> send)
    {
        QuestElement element = questElements.Find(e => e.quest != null && e.quest.slotId == slotId);
        if (element == null || !questRequests.Add(slotId))
        {
            return;
        }
        element.requestInProgressIndicator.gameObject.SetActive(true);
        send(slotId, (request, response) =>
        {
            ApplyQuestAnswer((JObject)response["result"]);
            element.slotAnimator.SetTrigger("Hide");
        }, null, null, request =>
        {
            questRequests.Remove(slotId);
            element.requestInProgressIndicator.gameObject.SetActive(false);
        });
    }

    void ApplyQuestAnswer(JObject result)
    {
        if (result["player_quests"] != null)
        {
            Player.Instance.quests = result["player_quests"].ToObject<List<Player.Quest>>();
        }
        if (result["player_money"] != null)
        {
            Player.Instance.state.moneys = result["player_money"].ToObject<List<Player.Money>>();
        }
        if (result["timers_info"] != null)
        {
            Player.Instance.timersInfo = result["timers_info"].ToObject<Player.TimersInfo>();
        }
        if (SingletonMonoBehaviour<MetaGameUI>.DoesInstanceExist())
        {
            SingletonMonoBehaviour<MetaGameUI>.Instance.UpdateMenu();
        }
        if (Pages.DoesInstanceExist())
        {
            Pages.Instance.GetPage<ShopPage>().UpdatePage();
        }
    }

    /// <summary>
    /// A slot's progress counter runs while this page is shown, each time the slot is rebuilt with
    /// more progress than it showed.
    /// </summary>
    void Update()
    {
        foreach (QuestElement element in questElements)
        {
            if (element.state == QuestSlotState.Quest && element.oldProgressValue < element.newProgressValue)
            {
                element.progressUpdateAllowed = true;
            }
        }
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
            if (jResponse["self_info"] != null) SingletonMonoBehaviour<Player>.Instance.state.selfInfo = jResponse["self_info"].ToObject<Player.SelfInfo>();
            Debug.Log("Joined battle " + jResponse["battle_id"]);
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
