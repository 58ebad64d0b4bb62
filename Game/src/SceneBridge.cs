/// <summary>
/// Values that one scene leaves for the next.
/// </summary>
public static class SceneBridge
{
    public static Scene PreviousScene;
    public static BattleType battleType;
    public static bool FromReplay;
    public static bool ReturnedFromBattle;
    public static int RecievedChestSlot;
}
