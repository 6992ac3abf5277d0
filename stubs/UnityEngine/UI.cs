// Stand-in of the Unity engine (not the engine): UnityEngine.UI and CanvasGroup — the UI components hold their
// values and raise their events; nothing is laid out or drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>Fades a UI subtree as a whole; alpha multiplies the alpha of the graphics below it.</summary>
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.UI
{
    /// <summary>Base of every drawn UI element.</summary>
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        /// <summary>Whether the element can be hit by pointer raycasts (and so block clicks).</summary>
        public virtual bool raycastTarget { get; set; } = true;

        /// <summary>The texture the element draws with; the white texture for the plain graphic.</summary>
        public virtual Texture mainTexture
        {
            get { return Texture2D.whiteTexture; }
        }
    }

    /// <summary>A graphic that a mask can clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }

        /// <summary>Whether the sprite keeps its proportions inside the rect (instead of being stretched).</summary>
        public bool preserveAspect { get; set; }
    }

    /// <summary>Draws a texture (not a sprite); uvRect selects the part of the texture that is shown.</summary>
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture
        {
            get { return texture ?? Texture2D.whiteTexture; }
        }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    /// <summary>The tints of a selectable in each of its states.</summary>
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color disabledColor { get; set; }

        /// <summary>Unity's default block: white, and half-transparent grey when disabled.</summary>
        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255),
                    disabledColor = new Color32(200, 200, 200, 128)
                };
            }
        }
    }

    /// <summary>Base of the UI controls the user can interact with.</summary>
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        /// <summary>True when the control reacts to input: interactable, enabled and in an active hierarchy.</summary>
        protected bool IsInteractable()
        {
            return interactable && enabled && gameObject.activeInHierarchy;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>A left click on an interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsInteractable())
            {
                return;
            }
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool isOnValue;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting a different value invokes onValueChanged with it.</summary>
        public bool isOn
        {
            get { return isOnValue; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        /// <summary>A left click on an interactable toggle flips it.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsInteractable())
            {
                return;
            }
            isOn = !isOn;
        }

        private void Set(bool value, bool sendCallback)
        {
            if (isOnValue == value)
            {
                return;
            }
            isOnValue = value;
            if (sendCallback)
            {
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float valueField;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;

        /// <summary>Kept between minValue and maxValue; setting a different value invokes onValueChanged.</summary>
        public float value
        {
            get { return valueField; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (valueField == newValue)
            {
                return;
            }
            valueField = newValue;
            if (sendCallback)
            {
                onValueChanged.Invoke(newValue);
            }
        }
    }

    /// <summary>The legacy text input field.</summary>
    public class InputField : Selectable
    {
        /// <summary>True while the field is the event system's selected object (and so takes the typing).</summary>
        public bool isFocused
        {
            get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; }
        }
    }

    /// <summary>Overrides the size the layout system would give the object; -1 means not set.</summary>
    public class LayoutElement : UIBehaviour
    {
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
    }

    /// <summary>Base of the components that place their children.</summary>
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    /// <summary>Places its children in a column.</summary>
    public class VerticalLayoutGroup : LayoutGroup
    {
    }

    /// <summary>Places its children on a grid.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
    }
}
