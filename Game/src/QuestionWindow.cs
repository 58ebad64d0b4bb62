/// <summary>
/// A Window that adds no members of its own.
/// </summary>
public class QuestionWindow : Window
{
}
