/// <summary>
/// Whether a quest slot holds a quest or is empty.
/// </summary>
public enum QuestSlotState
{
    Quest,
    Empty
}
