// Part of the Unity engine stand-in: UnityEngine.UI.InputField, which holds the typed text. The
// selected field takes what the keyboard types (the host's `type` line): each symbol is added to its
// text, shown by its text component and reported by onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        static InputField s_Selected;

        string m_Text = "";

        /// <summary>Setting another text shows it in the text component and reports it, as Unity does.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }
        public Text textComponent;
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        /// <summary>The field that has the input focus, while it is active.</summary>
        public static InputField selected { get { return s_Selected != null && s_Selected.isActiveAndEnabled ? s_Selected : null; } }

        public override void Select() { s_Selected = this; }

        /// <summary>Types the symbols one by one, as the keyboard would.</summary>
        public void Type(string symbols)
        {
            foreach (var symbol in symbols) text += symbol;
        }
    }
}
