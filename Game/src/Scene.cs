/// <summary>
/// The game's scenes.
/// </summary>
public enum Scene
{
    MetaGame,
    Battle
}
