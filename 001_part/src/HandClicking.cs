using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial's pointing hand. Its object stays on (it is a singleton); the hand itself is a child it shows and hides.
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
            ChildParts.TextOf(hand).text = "tap here";
            hand.SetActive(false);
        }
    }

    public void Show(Vector3 position, bool animate = true)
    {
        EnsureHand();
        Animated = animate;
        hand.transform.position = position;
        hand.SetActive(true);
    }

    public void Hide()
    {
        EnsureHand();
        hand.SetActive(false);
    }
}
