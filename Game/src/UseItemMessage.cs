using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The parts of the message shown when an item is used.
/// </summary>
public class UseItemMessage : MonoBehaviour
{
    public Text additionalText;
    public Formatter buffFormatter;
    public Formatter verticalFormatter;
}
