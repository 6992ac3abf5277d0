/*
 * Holds what one HUD button shows and does; HudButtonScript reads it, preferring
 * complexHoverGetter over hoverText.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class HudButtonData
    {
        public Sprite sprite;
        public string hoverText;
        public Action onClick;
        /// <summary>
        /// Optional marker drawn over the main sprite; null means no marker.
        /// </summary>
        public Sprite onTopSprite;
        public Func<IEnumerable<DisplayBuilderWidgetData>> complexHoverGetter;
    }
}
