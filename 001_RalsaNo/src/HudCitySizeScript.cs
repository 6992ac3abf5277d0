/*
 * Shows progress toward the next city size: a population over capacity text and two progress bars,
 * one for capacity and one for population, each scaled between the current and the next size's
 * minimum population. Simulate redraws every call, but the current size label is rewritten only
 * when the current size changes. At the maximum size the bars fill, the label shows the max text
 * and the hover is switched off. The hover is a widget that calls GetHoverText again for its text.
 */
using System.Collections.Generic;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class HudCitySizeScript : MonoBehaviour
    {
        [SerializeField] WidgetProgressBar capacityProgressBar;
        [SerializeField] WidgetProgressBar populationProgressBar;
        [SerializeField] TextMeshProUGUI currentSizeText;
        [SerializeField] TextMeshProUGUI nextSizeText;
        [SerializeField] TextMeshProUGUI popText;
        [SerializeField] private HoverFromDelegate hoverElement;

        protected CitySizeManager citySizeManager;
        /// <summary>
        /// The size last written to currentSizeText, used to skip rewriting it when unchanged.
        /// </summary>
        protected CitySizeConfig lastCurrentSize;


        public void Initialize(CitySizeManager citySizeManager)
        {
            this.citySizeManager = citySizeManager;

            hoverElement.Initialize(GetHover);
        }


        public void Simulate(float deltaTime, float unscaledTime)
        {
            UpdateDisplay();
        }


        protected void UpdateDisplay()
        {
            var next = citySizeManager.NextSizeConfig;
            var current = citySizeManager.CurrentSizeConfig;

            var pop = citySizeManager.GetCurrentPopulation();
            var capacity = citySizeManager.GetCurrentCapacity();

            popText.text = $"{pop} / {capacity}";

            if (next == null)
            {
                // hoverElement.enabled also serves as a one-time flag: the max-size display is
                // written once, then the hover is disabled and later calls only return.
                if (hoverElement.enabled)
                {
                    lastCurrentSize = current;

                    currentSizeText.text = TextUtils.GetText("hud.citysize.current-size", current?.Name,
                        GameUtils.CityName);
                    nextSizeText.text = TextUtils.GetText("hud.citysize.maxsize");
                    hoverElement.enabled = false;

                    capacityProgressBar.Value = 1;
                    populationProgressBar.Value = 1;
                }

                return;
            }

            // Progress is measured from the current threshold. Example: current minimum 100, next
            // minimum 250 and capacity 175 give (175 - 100) / 150 = 0.5; with no current size the
            // offset is 0.
            var offset = current == null ? 0 : current.MinPopulation;
            var diff = next.MinPopulation - offset;

            // Clamped, so a value past the next threshold shows a full bar and one under the
            // current threshold shows an empty bar.
            capacityProgressBar.Value = Mathf.Clamp((capacity - offset) / (float) diff, 0, 1);
            populationProgressBar.Value = Mathf.Clamp((pop - offset) / (float) diff, 0, 1);

            nextSizeText.text = TextUtils.GetText("hud.citysize.next-size", pop, next.MinPopulation);

            if (lastCurrentSize == current)
            {
                return;
            }

            lastCurrentSize = current;

            currentSizeText.text = TextUtils.GetText("hud.citysize.current-size", current.Name, GameUtils.CityName);
        }


        private IEnumerable<DisplayBuilderWidgetData> GetHover()
        {
            var dataForPeople = new DisplayBuilderWidgetData()
            {
                widgetPrefabName = "HoverWidgetUpdatingTextPrefab",
                initData = (System.Func<string>) GetHoverText
            };

            // A single widget whose init data is the GetHoverText delegate, so the hover text is
            // rebuilt from live values.
            return Utils.MakeArray(dataForPeople);
        }

        private string GetHoverText()
        {
            var next = citySizeManager.NextSizeConfig;
            var pop = citySizeManager.GetCurrentPopulation();
            var capacity = citySizeManager.GetCurrentCapacity();

            return TextUtils.GetText("hud.citysize.hover-title", next.Name) + "\n\n" +
                   TextUtils.GetText("hud.citysize.hover-body", pop, capacity, next.MinPopulation,
                       next.Modifiers?.DescWithUnlocks);
        }
    }
}
