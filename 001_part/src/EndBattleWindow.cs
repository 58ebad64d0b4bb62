using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// Shows a battle's result and rewards, either from a finish_battle message or given directly.
/// </summary>
public class EndBattleWindow : Window
{
    public float timeAfterOpen;

    public void HandleFinishBattle(JObject jFinishBattle, string playerToken, BattleType battleType, int turnId, bool isReplay)
    {
        throw new NotImplementedException();
    }

    public void Init(string playerNickname, string enemyNickname, BattleResult result, int ratingChange, int chestSlotId, int moneyReward, bool isReplay)
    {
        throw new NotImplementedException();
    }

    public void ShowEmoji(string token, int emojiId)
    {
        throw new NotImplementedException();
    }
}
