public class NoInternetConnectionWindow : Window
{
    public bool EndBattleWindowCase { get; set; }
}
