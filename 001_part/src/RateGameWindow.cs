public class RateGameWindow : Window
{
}
