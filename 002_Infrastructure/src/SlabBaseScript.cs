using System;
using System.Reflection;
using RalsaNo;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Infrastructure
{
    /// <summary>
    /// Base of list entries ("slabs") that show one object: keeps the object and its click and
    /// hover actions, handles clicks (only while enabled, unless allowClickWhenDisabled) and shows
    /// the hover tooltip. Subclasses add an Initialize(T, UnityActions, object[]) that fills their
    /// own fields; lists reach it through ISlab&lt;T&gt;.
    /// </summary>
    public abstract class SlabBaseScript<T> : MonoBehaviour, ISlab<T>, IPointerClickHandler,
        IPointerEnterHandler, IPointerExitHandler where T : IIdentifiable
    {
        protected T obj;
        protected UnityActions actions;
        protected bool _enabled = true;
        /// <summary>
        /// Lets a disabled slab still react to clicks.
        /// </summary>
        protected bool allowClickWhenDisabled = false;
        protected bool hoverActive;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                OnSetEnabled(value);
            }
        }

        /// <summary>
        /// When set, pointing at the slab shows no tooltip at all.
        /// </summary>
        public bool DisableAllTooltips { get; set; }

        /// <summary>
        /// Plain hover text; used when there is neither a complex hover nor a text getter.
        /// </summary>
        protected virtual string HoverText => null;

        /// <summary>
        /// Hover text that is read again while the tooltip is shown.
        /// </summary>
        protected virtual Func<string> HoverTextGetter => null;

        /// <summary>
        /// Keeps the object and the actions; callers refresh the display themselves.
        /// </summary>
        public void Initialize(T item)
        {
            Initialize(null, item);
        }

        protected void Initialize(UnityActions actions, T item)
        {
            this.actions = actions;
            this.obj = item;
        }

        /// <summary>
        /// Shows the current state of obj.
        /// </summary>
        public virtual void Refresh()
        {
        }

        protected virtual void OnSetEnabled(bool value)
        {
        }

        /// <summary>
        /// Lists call this; it runs the subclass's own public Initialize(T, UnityActions,
        /// object[]), which subclasses declare with their own defaults rather than as an override.
        /// </summary>
        void ISlab<T>.Initialize(T item, UnityActions actions, params object[] properties)
        {
            MethodInfo initialize = GetType().GetMethod("Initialize", BindingFlags.Public | BindingFlags.Instance,
                null, new[] { typeof(T), typeof(UnityActions), typeof(object[]) }, null);
            if (initialize == null)
            {
                throw new LoggedException(GetType().Name + " has no Initialize(" + typeof(T).Name + ", UnityActions, object[]) for lists");
            }
            initialize.Invoke(this, new object[] { item, actions, properties });
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (actions == null || !(_enabled || allowClickWhenDisabled))
            {
                return;
            }
            if (eventData.button == PointerEventData.InputButton.Left && actions.onClick != null)
            {
                string sound = actions.getClickSound?.Invoke();
                if (!string.IsNullOrEmpty(sound))
                {
                    AudioManager.PlayClipAtCamera(sound);
                }
                actions.onClick();
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                actions.onRightClick?.Invoke();
            }
        }

        /// <summary>
        /// A complex hover of the object (IHasComplexHover) wins over the text getter, which wins
        /// over the plain hover text.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            actions?.onHover?.Invoke();
            if (DisableAllTooltips)
            {
                return;
            }
            if (obj is IHasComplexHover complexHover && complexHover.HoverGenericGetter != null)
            {
                PanelManagerScript.ShowHover(complexHover.HoverGenericGetter());
                hoverActive = true;
            }
            else if (HoverTextGetter != null)
            {
                PanelManagerScript.ShowHover(HoverTextGetter);
                hoverActive = true;
            }
            else if (!string.IsNullOrEmpty(HoverText))
            {
                PanelManagerScript.ShowHover(HoverText);
                hoverActive = true;
            }
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            actions?.onUnhover?.Invoke();
            if (hoverActive)
            {
                PanelManagerScript.CloseHover();
                hoverActive = false;
            }
        }

        /// <summary>
        /// A slab hidden or destroyed while pointed at gets no pointer exit, so its tooltip is
        /// closed here.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (hoverActive)
            {
                PanelManagerScript.CloseHover();
                hoverActive = false;
            }
        }
    }
}
