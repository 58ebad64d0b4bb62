using System;

/// <summary>
/// Sends the player's battle actions to the battle server over the battle's WebSocket.
/// </summary>
public class BattleService : SingletonMonoBehaviour<BattleService>
{
    public void Init(WebSocketPipe pipe)
    {
        throw new NotImplementedException();
    }

    public void MovePlayer(int x, int y, int turnId)
    {
        throw new NotImplementedException();
    }

    public void SuicidePlayer()
    {
        throw new NotImplementedException();
    }

    public void WinBattle()
    {
        throw new NotImplementedException();
    }

    public void QuitBattle()
    {
        throw new NotImplementedException();
    }

    public void EmotePlayer(int emotionId)
    {
        throw new NotImplementedException();
    }

    public void ReadyToStart()
    {
        throw new NotImplementedException();
    }
}
