using System.Collections.Generic;
using RalsaNo;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Infrastructure
{
    /// <summary>
    /// Shows a tooltip with an optional title and a body text while the pointer is over this
    /// object. Nothing is shown while both texts are empty.
    /// </summary>
    public class HoverFromKey : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string textTitle;
        public string textBody;

        protected bool hoverActive;

        public void SetTexts(string body)
        {
            SetTexts(null, body);
        }

        public void SetTexts(string title, string body)
        {
            textTitle = title;
            textBody = body;
            SetTexts();
        }

        /// <summary>
        /// Applies textTitle and textBody as they are now; a tooltip already showing is rebuilt.
        /// </summary>
        public void SetTexts()
        {
            if (hoverActive)
            {
                ShowHover();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            ShowHover();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            CloseHover();
        }

        protected void OnDisable()
        {
            CloseHover();
        }

        protected void ShowHover()
        {
            if (string.IsNullOrEmpty(textTitle) && string.IsNullOrEmpty(textBody))
            {
                CloseHover();
                return;
            }
            var hoverData = new List<DisplayBuilderWidgetData>();
            hoverData.AddTitle(textTitle);
            hoverData.AddText(textBody);
            PanelManagerScript.ShowHover(hoverData);
            hoverActive = true;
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
