public class WaitingForPlayersWindow : Window
{
}
