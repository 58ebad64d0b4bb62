using System;

/// <summary>
/// How long Battle waits after an influence of this card; the UNDEFINED entry is the fallback.
/// </summary>
[Serializable]
public class InfluenceTiming
{
    public BattleItem influence;
    public float timing;
}
