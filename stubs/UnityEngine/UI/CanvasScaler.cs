// Part of the Unity engine stand-in: UnityEngine.UI.CanvasScaler, which would scale a canvas to the screen.
namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }
}
