using UnityEngine;

/// <summary>
/// Base of the icons shown for offers and quests.
/// </summary>
public class OfferIcon : MonoBehaviour
{
}
