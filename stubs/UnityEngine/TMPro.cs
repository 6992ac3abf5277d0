// Stand-in of the Unity engine (not the engine): TextMeshPro (TMPro) — text components hold their text, the input
// field keeps its text, label and events; nothing is drawn.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Base of the TextMeshPro text components.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    /// <summary>TextMeshPro text inside a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>
    /// TextMeshPro input field. Its text is shown by textComponent; the placeholder is shown while the text is
    /// empty.
    /// </summary>
    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string textValue = "";

        private TMP_Text m_TextComponent;

        private Graphic m_Placeholder;

        /// <summary>
        /// The component that displays the text. A field set up without one gets a "Text" child, as the
        /// editor's default input field has.
        /// </summary>
        public TMP_Text textComponent
        {
            get { return m_TextComponent ??= NewTextChild("Text"); }
            set { m_TextComponent = value; }
        }

        /// <summary>The graphic shown while the field is empty (a "Placeholder" text child if none was set).</summary>
        public Graphic placeholder
        {
            get { return m_Placeholder ??= NewTextChild("Placeholder"); }
            set { m_Placeholder = value; }
        }

        /// <summary>Whether all the text is selected when the field gets the focus.</summary>
        public bool onFocusSelectAll { get; set; } = true;

        /// <summary>Invoked with the text when the user submits it (Enter).</summary>
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        /// <summary>Invoked with the new text each time the text changes.</summary>
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>Setting a different text updates the label and invokes onValueChanged.</summary>
        public string text
        {
            get { return textValue; }
            set { SetText(value, true); }
        }

        /// <summary>True while the field is the event system's selected object (and so takes the typing).</summary>
        public bool isFocused
        {
            get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        /// <summary>Gives the field the focus: it becomes the selected object of the current event system.</summary>
        public void ActivateInputField()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        private TextMeshProUGUI NewTextChild(string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(transform, false);
            return child.AddComponent<TextMeshProUGUI>();
        }

        private void SetText(string input, bool sendCallback)
        {
            input = input ?? "";
            if (textValue == input)
            {
                return;
            }
            textValue = input;
            if (textComponent != null)
            {
                textComponent.text = textValue;
            }
            if (placeholder != null)
            {
                placeholder.enabled = textValue.Length == 0;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(textValue);
            }
        }
    }
}
