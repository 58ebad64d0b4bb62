// Part of the Unity engine stand-in: UnityEngine.UI.Selectable, the base of UI controls.
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>Gives the control the input focus; there is no input, so nothing follows.</summary>
        public virtual void Select() { }
    }
}
