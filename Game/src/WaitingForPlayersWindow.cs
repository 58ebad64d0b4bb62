/// <summary>
/// Adds nothing to Window, so WindowManager can open and close it by this type.
/// </summary>
public class WaitingForPlayersWindow : Window
{
}
