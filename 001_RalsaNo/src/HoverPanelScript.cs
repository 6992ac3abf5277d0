/*
 * Places a tooltip whose contents come from a display builder and fades it in after a configured
 * delay. Initialize fills the builder, makes the panel transparent and restarts the timer.
 * LateUpdate then follows the hover position every frame until the delay passes and sets the panel
 * opaque. With a 0.5 s delay at 60 fps, it follows for about 30 frames.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo {
    //displays hover data through a display builder and positions itself nicely
    public class HoverPanelScript : PanelBaseScript {
        [SerializeField]
        private DisplayBuilderScript displayBuilder;
        [SerializeField]
        private RectTransform rect;

        /// <summary>
        /// -1 means the delay has not been read; the first Initialize reads it from config and
        /// later calls reuse it.
        /// </summary>
        protected float tooltipAppearTime = -1;
        protected float elapsedTime;
        protected CanvasGroup cg;

        protected override bool AnimateOpen => false;

        private void LateUpdate() {

            // Once elapsed time reaches the delay, repositioning stops as well, so the visible
            // tooltip stays where it appeared. Time is advanced by the unscaled delta.
            if(elapsedTime < tooltipAppearTime) {
                Reposition();
                elapsedTime += TimeManager.UnscaledDeltaTime;
                if(elapsedTime >= tooltipAppearTime) {
                    gameObject.SetAlpha(1f, cg);
                }
            }
            
        }

        public void Initialize(IEnumerable<DisplayBuilderWidgetData> hoverWidgets) {
            displayBuilder.Initialize(hoverWidgets);
            gameObject.SetAlpha(0f, cg);
            elapsedTime = 0;
            if (tooltipAppearTime < 0) {
                tooltipAppearTime = GameConfig.Config.GetValue<float>("display.panels.tooltip-appear");
            }
        }

        private void Reposition() {
            Utils.SetHoverPosition(rect);
        }

    }
}
