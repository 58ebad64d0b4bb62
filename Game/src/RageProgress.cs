/*
 * Shows a person's rage as "Rage current/max" and its multiplier as "x" plus the coefficient,
 * using child parts found by name.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A person's rage bar with its multiplier label.
/// </summary>
public class RageProgress : MonoBehaviour
{
    public GameObject RageMultiplier;
    public Text progressText;

    void Awake()
    {
        ChildParts.Ensure(this, ref RageMultiplier, "RageMultiplier");
        ChildParts.Ensure(this, ref progressText, "RageBar");
    }

    public void SetRageMultiplierText(int rageCoeff)
    {
        // Awake is called again so the parts are found even when a setter runs before the object
        // has woken.
        Awake();
        ChildParts.TextOf(RageMultiplier).text = "x" + rageCoeff;
    }

    public void SetProgress(int rage, int rageMaxValue)
    {
        Awake();
        progressText.text = string.Format("Rage {0}/{1}", rage, rageMaxValue);
    }
}
