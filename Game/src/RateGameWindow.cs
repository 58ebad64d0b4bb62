using UnityEngine;

/// <summary>
/// Asks the player to rate the game: rating opens the game's store page (the balance's rate_game
/// link), later just closes.
/// </summary>
public class RateGameWindow : Window
{
    public Localizator questionText;

    public override void OnOpen()
    {
        base.OnOpen();
        questionText.key = "rate_game_question";
        questionText.Localize();
    }

    public void OnRate()
    {
        Application.OpenURL(SingletonMonoBehaviour<Balance>.Instance.Docs["Links"].SelectSingleNode("row[@key='rate_game']").GetStr("value"));
        Close();
    }

    public void OnLater()
    {
        Close();
    }
}
