using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The clan page's chat tab. A replay link in the chat opens that battle's replay.
/// </summary>
public class ChatTab : MonoBehaviour
{
    public event Action OnFriendlyBattleRequestStarted;
    public event Action OnFriendlyBattleRequestEnded;

    /// <summary>
    /// A replay link: the game server gives the battle's record as a join_battle response (or its error), and the
    /// Battle scene loads with it and no socket, so Battle plays it as a replay seen by the watcher's token.
    /// </summary>
    public void WatchReplay(string battleId)
    {
        SingletonMonoBehaviour<GameService>.Instance.GetReplay(battleId,
            (request, jResponse) => LoadReplay(new Loader.JsonResponse { jSuccess = jResponse }),
            (request, jResponse) =>
            {
                LoadReplay(new Loader.JsonResponse { jError = jResponse });
                return true;
            });
    }

    static void LoadReplay(Loader.JsonResponse response)
    {
        Player player = SingletonMonoBehaviour<Player>.Instance;
        player.state.battleServiceInfo = null;
        player.replayInfo.myBattleToken = response.jSuccess != null ? response.jSuccess["my_battle_token"].Value<string>() : null;
        SceneBridge.battleType = BattleType.NONE;
        Loader loader = SingletonMonoBehaviour<Loader>.Instance;
        loader.SetSceneData("Battle", reload => HandOut(response));
        loader.LoadScene("Battle", 0f, 1f);
    }

    static IEnumerator HandOut(Loader.JsonResponse response)
    {
        SingletonMonoBehaviour<Loader>.Instance.AddJsonResponse("join_battle", response);
        yield break;
    }
}
