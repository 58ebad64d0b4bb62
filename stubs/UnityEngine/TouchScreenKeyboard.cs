// Part of the Unity engine stand-in: UnityEngine.TouchScreenKeyboard. The desktop has no on-screen
// keyboard, so an opened one only holds its text.
namespace UnityEngine
{
    public sealed class TouchScreenKeyboard
    {
        readonly string m_Text;

        TouchScreenKeyboard(string text) { m_Text = text; }

        public static bool visible { get { return false; } }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
        {
            return new TouchScreenKeyboard(text);
        }
    }
}
