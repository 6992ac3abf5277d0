/*
 * Text button slab with a background that switches between a regular and a selected sprite.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class SelectableTextSlabScript : TextButtonSlabScript
    {
        [SerializeField]
        private Sprite regularBackgroundSprite = default;

        [SerializeField]
        private Sprite selectedBackgroundSprite = default;

        [SerializeField]
        private Image selectedBackgroundImage = default;

        /// <summary>
        /// Swaps just the background sprite; callers track which slab is selected.
        /// </summary>
        public void SetSelected(bool selected)
        {
            selectedBackgroundImage.sprite = selected ? selectedBackgroundSprite : regularBackgroundSprite;
        }
    }
}
