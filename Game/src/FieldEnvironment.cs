/// <summary>
/// Battle environment ids that Battle names; both are static fields (Battle.staticEnvironments).
/// </summary>
public enum FieldEnvironment
{
    BakuFactory = 7,
    Graveyard = 9
}
