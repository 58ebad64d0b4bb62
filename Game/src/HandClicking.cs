using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial's pointing hand. It shows (its object and the hand child) only while it points.
/// </summary>
public class HandClicking : SingletonMonoBehaviour<HandClicking>
{
    public GameObject hand;

    public bool Animated { get; private set; }

    void EnsureHand()
    {
        if (hand == null)
        {
            ChildParts.Ensure(this, ref hand, "Hand");
            hand.SetActive(false);
        }
        ChildParts.TextOf(hand).text = "tap here";
    }

    public void Show(Vector3 position, bool animate = true)
    {
        EnsureHand();
        Animated = animate;
        hand.transform.position = position;
        hand.SetActive(true);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        EnsureHand();
        hand.SetActive(false);
        gameObject.SetActive(false);
    }
}
