using System.Collections;
using RalsaNo;
using UnityEngine;
using UnityEngine.UI;

namespace Infrastructure
{
    /// <summary>
    /// Warnings panel entry: an icon slab whose background takes the warning's colour and which
    /// blinks for as long as the warning asks for it.
    /// </summary>
    public class WarningSlabScript : IconTextSlabScript
    {
        /// <summary>
        /// Seconds for one fade out and back in.
        /// </summary>
        protected const float BlinkPeriod = 1f;

        [SerializeField]
        protected Image background = default;
        [SerializeField]
        protected CanvasGroup canvasGroup = default;

        protected Coroutine blinkCoroutine;

        public IWarningData WarningData => obj as IWarningData;

        public override void Refresh()
        {
            base.Refresh();
            if (background != null)
            {
                background.color = WarningData.BgColor;
            }
        }

        /// <summary>
        /// Starts blinking when the warning is a blinking one and the slab is not blinking yet.
        /// </summary>
        public void StartBlinkIfNeeded()
        {
            // Coroutines cannot start on an inactive object.
            if (blinkCoroutine != null || !WarningData.IsBlinking || !gameObject.activeInHierarchy)
            {
                return;
            }
            blinkCoroutine = StartCoroutine(BlinkCoroutine());
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Coroutines stop with the object; the next StartBlinkIfNeeded starts a fresh one.
            blinkCoroutine = null;
            SetAlpha(1f);
        }

        /// <summary>
        /// Alpha goes from 1 to 0 and back each period, until the warning stops blinking.
        /// </summary>
        protected IEnumerator BlinkCoroutine()
        {
            float time = 0;
            while (WarningData.IsBlinking)
            {
                time = (time + TimeManager.UnscaledDeltaTime) % BlinkPeriod;
                SetAlpha(Mathf.Abs(time - BlinkPeriod / 2) / (BlinkPeriod / 2));
                yield return null;
            }
            SetAlpha(1f);
            blinkCoroutine = null;
        }

        protected void SetAlpha(float alpha)
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = alpha;
            }
        }
    }
}
