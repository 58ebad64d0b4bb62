/// <summary>
/// Asks the player to rate the game; its buttons and texts come with the window's prefab.
/// </summary>
public class RateGameWindow : Window
{
}
