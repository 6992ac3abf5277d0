using System;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Base of every window and HUD panel: opening shows the panel's object and refreshes its
    /// contents, closing hides it, raises onClose and tells the panel manager so it can forget the
    /// active panel and lift a pause the panel asked for.
    /// </summary>
    public abstract class PanelBaseScript : MonoBehaviour, ITwoWindowsContent
    {
        /// <summary>
        /// Raised once each time an open panel is closed, not when Close runs on a closed panel.
        /// </summary>
        public event Action onClose;

        /// <summary>
        /// Cleared by containers that open the panel as a child; the open animation also needs
        /// AnimateOpen.
        /// </summary>
        [HideInInspector]
        public bool showOpenAnimation = true;

        public bool IsOpen { get; protected set; }

        /// <summary>
        /// Panels that may not be closed by the player (right click, Esc) return false.
        /// </summary>
        public virtual bool CanClose => true;

        /// <summary>
        /// Whether this kind of panel plays the open animation; the stand-in engine draws nothing,
        /// so the animation only exists as this setting.
        /// </summary>
        protected virtual bool AnimateOpen => true;

        /// <summary>
        /// True when the last Open asked for the open animation.
        /// </summary>
        protected bool IsOpenAnimated { get; private set; }

        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        public virtual void Open()
        {
            IsOpenAnimated = showOpenAnimation && AnimateOpen;
            Show();
        }

        /// <summary>
        /// Shows the panel again with refreshed contents, without closing it first, so onClose
        /// listeners (such as a containing window) are not triggered.
        /// </summary>
        public void Reopen()
        {
            IsOpenAnimated = false;
            Show();
        }

        /// <summary>
        /// Hides the panel and releases it as the active panel, but does not count as closing:
        /// onClose is not raised and a pause it asked for stays.
        /// </summary>
        public void Hide()
        {
            IsOpen = false;
            gameObject.SetActive(false);
            SystemsManager.Instance?.PanelManager?.PanelHidden(this);
        }

        public virtual void Close()
        {
            bool wasOpen = IsOpen;
            Hide();
            if (!wasOpen)
            {
                return;
            }
            SystemsManager.Instance?.PanelManager?.PanelClosed(this);
            onClose?.Invoke();
        }

        /// <summary>
        /// Fills the panel from its data; runs on every Open and Reopen.
        /// </summary>
        protected virtual void RefreshDisplay()
        {
        }

        private void Show()
        {
            gameObject.SetActive(true);
            IsOpen = true;
            RefreshDisplay();
        }
    }
}
