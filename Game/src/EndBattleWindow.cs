/*
 * Fills the end-of-battle texts either from a finish_battle message or from values passed to Init,
 * and shows emojis sent by either side. HandleFinishBattle finds both players' entries by token,
 * derives the result and rewards, and hands them to Init, which writes every text. Each entry
 * point first builds any text part left empty.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a battle's result and rewards, either from a finish_battle message or given directly, with both nicknames
/// and the emojis sent meanwhile. Closing it (Close) takes the player back to the meta game through Battle's
/// window-closed handler. A finish_battle message is read as
/// {winner_token (null for a draw), chest_slot_id?, players: [{token, result? ("win"/"lose"/"draw"), rating_change?, money?, nickname?}]};
/// a player's own result wins over winner_token.
/// </summary>
public class EndBattleWindow : Window
{
    /// <summary>
    /// Zeroed in OnOpen and raised by each frame's deltaTime, so it counts seconds since the window
    /// last opened.
    /// </summary>
    public float timeAfterOpen;

    public Text resultText;
    public Text playerNicknameText;
    public Text enemyNicknameText;
    public Text cupsText;
    public Text moneyText;
    public Text playerEmojiText;
    public Text enemyEmojiText;

    public BattleResult Result { get; private set; }

    public override void Awake()
    {
        base.Awake();
        EnsureTexts();
    }

    public override void OnOpen()
    {
        base.OnOpen();
        timeAfterOpen = 0;
    }

    void Update()
    {
        timeAfterOpen += Time.deltaTime;
    }

    public void HandleFinishBattle(JObject jFinishBattle, string playerToken, BattleType battleType, int turnId, bool isReplay)
    {
        var jPlayers = jFinishBattle["players"] as JArray ?? new JArray();
        // The player's entry is the one carrying its token; the opponent is the first entry with
        // any other token; either is null when none matches.
        var jMe = jPlayers.OfType<JObject>().FirstOrDefault(p => (string)p["token"] == playerToken);
        var jEnemy = jPlayers.OfType<JObject>().FirstOrDefault(p => (string)p["token"] != playerToken);

        BattleResult result;
        var jResult = jMe != null ? jMe["result"] : null;
        // An explicit result wins over winner_token; any value other than "win" or "lose", e.g.
        // "draw", counts as Draw.
        if (jResult != null && jResult.Type != JTokenType.Null)
        {
            var value = jResult.Value<string>();
            result = value == "win" ? BattleResult.Win : value == "lose" ? BattleResult.Lose : BattleResult.Draw;
        }
        else
        {
            var winner = jFinishBattle["winner_token"];
            // With no result, an absent or null winner_token gives Draw, one equal to playerToken
            // gives Win, and any other gives Lose; e.g. winner "a" for player "b" is Lose.
            result = winner == null || winner.Type == JTokenType.Null ? BattleResult.Draw
                : winner.Value<string>() == playerToken ? BattleResult.Win : BattleResult.Lose;
        }

        // Missing or null fields fall back to no rating change, no money and chest slot -1.
        int ratingChange = IntOf(jMe, "rating_change", 0);
        int money = IntOf(jMe, "money", 0);
        int chestSlotId = IntOf(jFinishBattle, "chest_slot_id", -1);

        var battle = SingletonMonoBehaviour<Battle>.Instance;
        // Nicknames come from Battle's persons when Battle and its tokens are set, otherwise from
        // the message entries.
        var player = battle != null && battle.PlayerToken != null ? battle.GetPlayer() : null;
        var enemy = battle != null && battle.EnemyToken != null ? battle.GetEnemy() : null;
        string playerNickname = player != null ? player.Nickname : StringOf(jMe, "nickname");
        string enemyNickname = enemy != null ? enemy.Nickname : StringOf(jEnemy, "nickname");

        Init(playerNickname, enemyNickname, result, ratingChange, chestSlotId, money, isReplay);
    }

    public void Init(string playerNickname, string enemyNickname, BattleResult result, int ratingChange, int chestSlotId, int moneyReward, bool isReplay)
    {
        EnsureTexts();
        Result = result;
        resultText.text = result == BattleResult.Win ? ChildParts.Localize("battle_win", "Victory!")
            : result == BattleResult.Lose ? ChildParts.Localize("battle_lose", "Defeat")
            : ChildParts.Localize("battle_draw", "Draw");
        playerNicknameText.text = playerNickname ?? string.Empty;
        enemyNicknameText.text = "vs " + (enemyNickname ?? string.Empty);
        // Replays show neither cups nor gold. Cups carry their sign: 12 gives "Cups +12", -8 gives
        // "Cups -8", 0 gives "Cups 0"; zero gold shows nothing.
        cupsText.text = isReplay ? string.Empty : string.Format("Cups {0}{1}", ratingChange > 0 ? "+" : string.Empty, ratingChange);
        moneyText.text = isReplay || moneyReward == 0 ? string.Empty : string.Format("Gold +{0}", moneyReward);
        // Emojis are cleared so no emoji from an earlier Init stays shown.
        playerEmojiText.text = string.Empty;
        enemyEmojiText.text = string.Empty;
    }

    public void ShowEmoji(string token, int emojiId)
    {
        EnsureTexts();
        var battle = SingletonMonoBehaviour<Battle>.Instance;
        // Only the player's own token goes to the player's side; any other token, or no Battle,
        // goes to the opponent's.
        var text = battle != null && token == battle.PlayerToken ? playerEmojiText : enemyEmojiText;
        // Ids below 7 are looked up as emoji_<id> with a plain fallback; higher ids show in
        // brackets.
        text.text = emojiId < 7 ? ChildParts.Localize("emoji_" + emojiId, "emoji " + emojiId) : string.Format("[emoji {0}]", emojiId);
    }

    void EnsureTexts()
    {
        ChildParts.Ensure(this, ref resultText, "Result");
        ChildParts.Ensure(this, ref playerNicknameText, "PlayerNickname");
        ChildParts.Ensure(this, ref enemyNicknameText, "EnemyNickname");
        ChildParts.Ensure(this, ref cupsText, "Cups");
        ChildParts.Ensure(this, ref moneyText, "Money");
        ChildParts.Ensure(this, ref playerEmojiText, "PlayerEmoji");
        ChildParts.Ensure(this, ref enemyEmojiText, "EnemyEmoji");
    }

    static int IntOf(JObject j, string key, int fallback)
    {
        var token = j != null ? j[key] : null;
        // A JSON null counts as missing, so the fallback covers explicit nulls too.
        return token == null || token.Type == JTokenType.Null ? fallback : token.Value<int>();
    }

    static string StringOf(JObject j, string key)
    {
        var token = j != null ? j[key] : null;
        return token == null || token.Type == JTokenType.Null ? null : token.Value<string>();
    }
}
