// Part of the Unity engine stand-in: UnityEngine.UI.InputField, which holds the typed text.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}
