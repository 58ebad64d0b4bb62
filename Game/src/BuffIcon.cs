/*
 * Shows one buff as two texts, its name with power and its remaining steps, plus an image loaded
 * from Resources by the buff's number.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A buff's icon with its power and remaining steps.
/// </summary>
public class BuffIcon : MonoBehaviour
{
    public Text powerText;
    public Text remainingStepsText;
    public Image image;

    void Awake()
    {
        ChildParts.Ensure(this, ref powerText, "Power");
        ChildParts.Ensure(this, ref remainingStepsText, "RemainingSteps");
        ChildParts.Ensure(this, ref image, "Image");
    }

    public void SetParameters(int duration, int power, BattleItem id, Luck luck)
    {
        // Re-running Awake builds any missing part even before Unity's own Awake has run; Ensure
        // skips parts already filled.
        Awake();
        powerText.text = string.Format("{0} power {1}", id, power);
        remainingStepsText.text = string.Format("{0} steps left", duration);
    }

    public void SetSprite(BattleItem id)
    {
        Awake();
        image.sprite = Resources.Load<Sprite>(string.Format("UI/BuffIcons/{0}", (int)id));
    }
}
