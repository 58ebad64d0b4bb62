public class QuestionWindow : Window
{
}
