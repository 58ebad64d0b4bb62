// Part of the Unity engine stand-in: UnityEngine.UI.CanvasScaler, which would scale a canvas to the screen.
namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
    }
}
