/// <summary>
/// How a battle ended for the player.
/// </summary>
public enum BattleResult
{
    Draw,
    Win,
    Lose
}
