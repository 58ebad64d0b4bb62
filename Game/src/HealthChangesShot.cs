using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One health change of a person, kept in Battle's health history for the log.
/// </summary>
public class HealthChangesShot
{
    public int turnId;
    public BattleStep step;
    public BattleItem influenceId;
    public int delta;
    public int result;
    public Dictionary<int, int> corrects;

    public override string ToString()
    {
        string correctsText = corrects == null ? string.Empty : string.Join(";", corrects.Select(c => c.Key + "," + c.Value));
        return string.Format("turn {0} {1} {2}: {3} -> {4} {5}", turnId, step, influenceId, delta, result, correctsText);
    }
}
