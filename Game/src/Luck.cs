/// <summary>
/// The luck that raised an effect; the numbers are the server's luck_id values, NONE (0) meaning no luck.
/// </summary>
public enum Luck
{
    NONE = 0,
    EXTRA_DURATION = 1,
    DOUBLE_DURATION = 2,
    TRIPLE_DURATION = 3,
    DOUBLE_DURATION_POWER = 4,
    DOUBLE_POWER = 5
}
