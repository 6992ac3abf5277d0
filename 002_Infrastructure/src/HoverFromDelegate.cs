using System;
using System.Collections.Generic;
using RalsaNo;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Infrastructure
{
    /// <summary>
    /// Shows a tooltip built by a delegate each time the pointer enters, so it reflects the state
    /// at that moment. A delegate returning null shows nothing; a disabled component shows nothing.
    /// </summary>
    public class HoverFromDelegate : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        protected Func<IEnumerable<DisplayBuilderWidgetData>> hoverGetter;
        protected bool hoverActive;

        public void Initialize(Func<IEnumerable<DisplayBuilderWidgetData>> hoverGetter)
        {
            this.hoverGetter = hoverGetter;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!enabled || hoverGetter == null)
            {
                return;
            }
            var hoverData = hoverGetter();
            if (hoverData == null)
            {
                return;
            }
            PanelManagerScript.ShowHover(hoverData);
            hoverActive = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            CloseHover();
        }

        protected void OnDisable()
        {
            CloseHover();
        }

        protected void CloseHover()
        {
            if (hoverActive)
            {
                PanelManagerScript.CloseHover();
                hoverActive = false;
            }
        }
    }
}
