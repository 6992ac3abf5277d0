using RalsaNo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Infrastructure
{
    /// <summary>
    /// A button showing the text of an ITextSlabContent, with its hover text as tooltip. Without
    /// content the button keeps the label it was built with and only gets actions.
    /// </summary>
    public class TextButtonSlabScript : SlabBaseScript<ITextSlabContent>, ISlab<ITextSlabContent>
    {
        [SerializeField]
        protected TextMeshProUGUI text = default;
        /// <summary>
        /// Optional; its interactable state follows Enabled.
        /// </summary>
        [SerializeField]
        protected Button button = default;

        protected override string HoverText => obj?.TextSlabHover;

        public void Initialize(ITextSlabContent content = null, UnityActions action = null, params object[] properties)
        {
            base.Initialize(action, content);
            Refresh();
        }

        public override void Refresh()
        {
            if (obj != null && text != null)
            {
                text.text = obj.TextSlabText;
            }
        }

        protected override void OnSetEnabled(bool value)
        {
            base.OnSetEnabled(value);
            if (button != null)
            {
                button.interactable = value;
            }
        }
    }
}
