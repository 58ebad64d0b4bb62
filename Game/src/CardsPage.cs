using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's cards page: the player's cards with their amounts and levels.
/// </summary>
public class CardsPage : MonoBehaviour, IPage
{
    public Transform scalableBack;
    public Text cardsText;

    public void Init()
    {
        UpdateWindow();
    }

    public Transform GetScalableBack()
    {
        return scalableBack;
    }

    public void UpdateWindow()
    {
        cardsText.text = "Cards: " + string.Join(", ", SingletonMonoBehaviour<Player>.Instance.state.cards.Select(c => c.id + " x" + c.amount + " (level " + c.level + ")"));
    }
}
