// Part of the Unity engine stand-in: UnityEngine.UI.Graphic, the base of drawn UI elements; it holds
// its colour and material, and nothing is drawn.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
    }
}
