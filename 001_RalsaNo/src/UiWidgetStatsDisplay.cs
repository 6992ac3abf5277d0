/*
 * Panel that shows a title above text produced by a caller-supplied function, with an optional
 * hover tooltip on the title. The text is read once in Initialize. When updating is true, the
 * function is kept and Update calls it again every frame.
 */
using System;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class UiWidgetStatsDisplay : UiWidgetBase
    {
        [SerializeField]
        protected TextMeshProUGUI titleText;

        [SerializeField]
        protected TextMeshProUGUI statsText;
        
        private Func<string> getStats;

        public static UiWidgetStatsDisplay Create(string title, string hover, Func<string> getStats, bool updating)
        {
            UiWidgetStatsDisplay newObj =
                Instantiate(
                    ResourceLoader<UiWidgetStatsDisplay>.GetResource(
                        "Prefabs/UiWidgets", "SelectedWidgetStats", false));
            newObj.Initialize(title, hover, getStats, updating);
            return newObj;
        }

        public void Update()
        {
            if (getStats != null)
                statsText.text = getStats();
        }

        public void Initialize(string title, string hover, Func<string> getStats, bool updating)
        {
            titleText.text = title;
            // getStats is invoked here whatever the value of updating, so it must not be null.
            statsText.text = getStats();
            if (!string.IsNullOrEmpty(hover))
            {
                titleText.gameObject.AddComponent<HoverFromKey>().SetTexts(hover);
            }

            this.getStats = updating ? getStats : null;
        }
    }
}
