/// <summary>
/// A tutorial line: its localization key ("{0}" is filled with a variant number when variantCount is not -1),
/// how it closes and how long it stays.
/// </summary>
public class TutorialReplica
{
    public enum Type
    {
        OutTimeOrSkipped = 0,
        Manual = 1
    }

    public Type type;
    public float timeToWait;

    string key;
    int variantCount;

    public TutorialReplica(string key, Type type, int variantCount, float timeToWait)
    {
        this.key = key;
        this.type = type;
        this.variantCount = variantCount;
        this.timeToWait = timeToWait;
    }

    /// <summary>
    /// The key, with "{0}" filled by a variant from 1 to variantCount picked at random.
    /// </summary>
    public string GetKey()
    {
        if (variantCount == -1) return key;
        return string.Format(key, UnityEngine.Random.Range(1, variantCount + 1));
    }
}
