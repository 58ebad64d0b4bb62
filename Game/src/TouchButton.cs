using UnityEngine;

/// <summary>
/// The game's button.
/// </summary>
public class TouchButton : MonoBehaviour
{
    public bool Interactable { get; set; }
}
