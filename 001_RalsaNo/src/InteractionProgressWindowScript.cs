/*
 * Progress window: Initialize sets the title and resets the bar to zero; callers then push values
 * through SetProgress.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class InteractionProgressWindowScript : WindowPanelBaseScript {
        [SerializeField]
        protected WidgetProgressBar progress;

        public void Initialize(string text) {
            base.Initialize(text);
            SetProgress(0f);
        }

        public void SetProgress(float value) {
            progress.Value = value;
        }

    }
}
