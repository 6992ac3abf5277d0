/*
 * Quickbar variant of the icon-text slab that adds an optional cooldown bar and a disabled look: a
 * background overlay plus a separate icon tint.
 */
using UnityEngine;
using Infrastructure;
using TMPro;
using UnityEngine.UI;
namespace RalsaNo
{
    public class QuickbarSlabScript : IconTextSlabScript
    {


        [SerializeField]
        protected Image disabledBg = default;
        [SerializeField]
        private Color regularIconColor = Color.white;
        [SerializeField]
        private Color disabledIconColor = Color.white;
        [SerializeField]
        private WidgetProgressBar cooldownProgressBar = default;
        public void SetCooldown(float val)
        {
            if (cooldownProgressBar != null)
            {
                cooldownProgressBar.Value = val;
            }
        }

        /// <summary>
        /// Runs the base handling first, shows the overlay only when disabled, and keeps clicks
        /// allowed in either state.
        /// </summary>
        protected override void OnSetEnabled(bool value)
        {
            base.OnSetEnabled(value);
            disabledBg.gameObject.SetActive(!value);
            itemIcon.color = value ? regularIconColor : disabledIconColor;
            allowClickWhenDisabled = true;
        }


    }
}
