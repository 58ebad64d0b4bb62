using Newtonsoft.Json.Linq;

/// <summary>
/// Sends the player's battle actions to the battle server over the battle's WebSocket.
/// </summary>
public class BattleService : SingletonMonoBehaviour<BattleService>
{
    private WebSocketPipe pipe;

    /// <summary>
    /// The pipe the actions go through; a replay gives null, and then nothing is sent.
    /// </summary>
    public void Init(WebSocketPipe pipe)
    {
        this.pipe = pipe;
    }

    public void MovePlayer(int x, int y, int turnId)
    {
        Send(new JObject { ["action_id"] = "move_player", ["x"] = x, ["y"] = y, ["turn_id"] = turnId });
    }

    public void SuicidePlayer()
    {
        Send(new JObject { ["action_id"] = "suicide_player" });
    }

    public void WinBattle()
    {
        Send(new JObject { ["action_id"] = "win_battle" });
    }

    public void QuitBattle()
    {
        Send(new JObject { ["action_id"] = "quit_battle" });
    }

    public void EmotePlayer(int emotionId)
    {
        Send(new JObject { ["action_id"] = "emote_player", ["emotion_id"] = emotionId });
    }

    public void ReadyToStart()
    {
        Send(new JObject { ["action_id"] = "ready_to_start" });
    }

    private void Send(JObject message)
    {
        if (pipe != null)
        {
            pipe.Send(message);
        }
    }
}
