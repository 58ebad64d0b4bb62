/// <summary>
/// The battle server's data types.
/// </summary>
public class BattleServerAPI
{
    public class BattleInfo
    {
    }

    public class Booster
    {
    }

    public class KnightRandomPick
    {
    }

    public class PvpResult
    {
    }

    public class PvpResultData
    {
    }

    public class UserInfo
    {
    }
}
