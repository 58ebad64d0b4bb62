// Part of the Unity engine stand-in: UnityEngine.UI.Image, which holds its sprite and fill.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }
}
