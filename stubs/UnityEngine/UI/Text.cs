// Part of the Unity engine stand-in: UnityEngine.UI.Text, which holds the text it shows.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }
}
