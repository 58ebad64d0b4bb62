/// <summary>
/// The kind of match; the numbers are the server's battle_type values, NONE (0) meaning not set yet.
/// </summary>
public enum BattleType
{
    NONE = 0,
    Player = 1,
    Bot = 2,
    Training = 3,
    Tutorial = 4
}
