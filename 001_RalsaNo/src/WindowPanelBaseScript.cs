/*
 * Base for centred windows. Right-clicking the window closes it when both rightClickClose and
 * CanClose allow it. Initialize(title) wires the optional close button and writes the title into
 * whichever title text components are assigned. Subclasses override CloseButtonClicked to change
 * what the close button does.
 */
using Infrastructure;
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace RalsaNo
{
    using Random = UnityEngine.Random;
    /// <summary>
    /// Main script of the window - a panel which is displayed in the center of the screen and which needs to closed after being viewed.
    /// </summary>
    public abstract class WindowPanelBaseScript : PanelBaseScript,
        UnityEngine.EventSystems.IPointerClickHandler
    {
        [SerializeField] protected WindowBaseRefScript windowBase;
        public bool rightClickClose = true;
        /// <summary>
        /// True only when both the style reference and its close button are set; ?. covers a
        /// missing windowBase.
        /// </summary>
        public bool HasCloseButton => windowBase?.closeButton != null;

        public RectTransform WindowTransform => transform as RectTransform;

        public virtual void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Left and middle clicks never close the window.
            if (rightClickClose && CanClose && eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Right)
            {
                Close();
            }
        }

        protected void Initialize(string title)
        {
            // Unlike HasCloseButton, these checks dereference windowBase directly, so it must be
            // assigned before Initialize is called.
            if (windowBase.closeButton != null)
            {
                // Routed through the virtual method so subclasses can replace the close behaviour.
                windowBase.closeButton.SetOnClick(CloseButtonClicked);
            }
            if(windowBase.titleText != null)
            {
                windowBase.titleText.text = title;
            }
            if(windowBase.tmTitle != null)
            {
                windowBase.tmTitle.text = title;
            }
        }

        protected virtual void CloseButtonClicked()
        {
            Close();
        }
    }
}
