/*
 * Panel that shows a win-shield component's progress and polls it every frame. The bar takes
 * Progress directly, and the text multiplies it by 100 and shows it with one decimal place.
 */
using System;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class UiWidgetShieldWinScript : UiWidgetBase
    {
        [SerializeField]
        protected WidgetProgressBar progressBar;
        
        [SerializeField]
        private TextMeshProUGUI progressText;

        protected MapObjectComponentWinShield shieldComp;
        
        
        public static UiWidgetShieldWinScript Create(
            MapObjectComponentWinShield comp)
        {
            UiWidgetShieldWinScript newObj =
                Instantiate(
                    ResourceLoader<UiWidgetShieldWinScript>.GetResource(
                        "Prefabs/UiWidgets", "SelectedWidgetShieldWin", false));
            newObj.Initialize(comp);
            return newObj;
        }

        protected void Update()
        {
            Refresh();
        }

        /// <summary>
        /// Only stores the component and registers no events, so Update is the only refresh.
        /// shieldComp must be set before the first frame, which Create does immediately after
        /// instantiating.
        /// </summary>
        public void Initialize(MapObjectComponentWinShield comp)
        {
            shieldComp = comp;
        }

        protected void Refresh()
        {
            progressBar.Value = shieldComp.Progress;
            // Progress 0.4567 becomes 45.67, which is formatted as "45.7".
            progressText.text = TextUtils.GetText("widgets.shieldwin.progress", (shieldComp.Progress * 100f).ToString("0.0"));
        }
    }
}
