// Part of the Unity engine stand-in: UnityEngine.UI.Button; onClick runs its listeners when invoked.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }
}
