/// <summary>
/// The screen quake an effect plays; None (0) is an effect's default.
/// </summary>
public enum Quake
{
    None = 0,
    Herd = 1
}
