/*
 * Drives the city launch panel. While a takeoff manager is known, it shows either the countdown
 * progress or the launch controls with weight and fuel as have/need text; when none is known, it
 * hides both. The takeoff manager comes from the current city map at Initialize and is replaced
 * whenever the pubsub raises cityMapSet. Simulate must be called each frame to refresh the
 * display. The launch button starts takeoff only after the configured minimum time in the map, and
 * cancelling asks for confirmation first.
 */
using Infrastructure;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class HudLaunchCityScript : MonoBehaviour
    {
        #region definitions

        [SerializeField] private GameObject launchProgressObj;
        [SerializeField] private GameObject launchUiObj;
        [SerializeField] private WidgetProgressBar launchProgressBar;
        [SerializeField] private TextButtonSlabScript launchButton;
        [SerializeField] private TextButtonSlabScript cancelButton;
        [SerializeField] private TextMeshProUGUI weightText;
        [SerializeField] private TextMeshProUGUI fuelText;
        [SerializeField] private HoverFromDelegate hoverArea;

        #endregion


        #region members

        protected TakeoffManager takeoffManager;
        protected ItemType fuelItem;

        #endregion

        public void Initialize(MapManager mapManager, PubsubManager pubsub)
        {
            // The city map may not exist yet at this point; the cityMapSet subscription below
            // supplies the takeoff manager later.
            if (mapManager?.CityMap != null)
            {
                CityMapSet(mapManager.CityMap);
            }
            pubsub.cityMapSet += CityMapSet;

            launchButton.Initialize(action: new UnityActions() { onClick = LaunchClicked });
            hoverArea.Initialize(GetLaunchHover);

            fuelItem = TypesManager.GetByKeyWithNull<ItemType>("fuel");
            // Refreshes now only if a map was already present, since UpdateDisplay reads
            // takeoffManager without a null check.
            if (takeoffManager != null)
            {
                UpdateDisplay();
            }

            cancelButton.Initialize(action: new UnityActions() { onClick = CancelClicked });
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // With no city map set there is nothing to launch, so both halves of the panel stay
            // hidden.
            if (takeoffManager == null)
            {
                launchProgressObj.SetActive(false);
                launchUiObj.SetActive(false);
                return;
            }

            UpdateDisplay();
        }

        protected void UpdateDisplay()
        {
            launchProgressObj.SetActive(takeoffManager.IsTakeoffCountdownStarted);
            // Countdown and launch controls are mutually exclusive: the controls show exactly when
            // the progress object does not.
            launchUiObj.SetActive(!launchProgressObj.activeSelf);
            launchProgressBar.Value = takeoffManager.TakeoffProgress;
            weightText.text = GameUtils.GetHaveNeedTextWithColor(takeoffManager.CarryWeight, takeoffManager.TotalWeight);
            var fuelHave = TakeoffManager.GetFuelHave();
            fuelText.text = GameUtils.GetHaveNeedTextWithColor(fuelHave, takeoffManager.TakeoffCosts);
            // Launch is allowed only when the carried weight reaches the total weight and the fuel
            // held is at least the takeoff cost.
            launchButton.Enabled = takeoffManager.CarryWeight >= takeoffManager.TotalWeight &&
                !(fuelHave < takeoffManager.TakeoffCosts);
        }

        protected void LaunchClicked()
        {
            var minTimeInMap = GameConfig.Config.GetValue<float>("config.min-time-in-map");
            // Remaining time is the configured minimum in cycles times the cycle length, minus the
            // time already spent in the map. For example, a minimum of 2 with a cycle of 60 and 90
            // already spent leaves 30, which is reported as 0.5 days.
            var timeTillMapExit = minTimeInMap * SystemsManager.Instance.TimeManager.cycleTime - SystemsManager.Instance.TimeManager.TimeInMap;
            var daysTillMapExit = timeTillMapExit / SystemsManager.Instance.TimeManager.cycleTime;
            if (timeTillMapExit > 0)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.launchmintimeinmap", daysTillMapExit.ToString("0.#")), "error");
                return;
            }
            takeoffManager.StartLaunch();
        }

        protected void CancelClicked()
        {
            // Once the city is airborne, the launch can no longer be cancelled.
            if (takeoffManager.IsInAir)
            {
                return;
            }
            PanelManagerScript.OpenYesNoWindow(TextUtils.GetText("windows.yesno.cancel-takeoff.title"), 
                TextUtils.GetText("windows.yesno.cancel-takeoff.text"), null, action: (approved) =>
                {
                    // Checked again because the city may take off while the confirmation window is
                    // open.
                    if (takeoffManager.IsInAir)
                    {
                        return;
                    }
                    if (approved)
                    {
                        takeoffManager.CancelLaunch();
                    }
                });
        }

        protected IEnumerable<DisplayBuilderWidgetData> GetLaunchHover()
        {
            // Gives no widgets while no city map has been set.
            if (takeoffManager == null)
            {
                return null;
            }
            var widgets = new List<DisplayBuilderWidgetData>();
            widgets.AddTitleCentered(TextUtils.GetText("widgets.launch.hover-title"), false);
            widgets.AddText(TextUtils.GetText("widgets.launch.hover-text"), false);
            widgets.AddSubtitle(TextUtils.GetText("widgets.launch.required-mats"), false);

            var costs = new Inventory();
            // The required materials are the fuel cost alone, compared against the city's
            // construction inventory.
            costs.AddItem(TypesManager.GetByKeyWithNull<ItemType>("fuel"), takeoffManager.TakeoffCosts);
            widgets.AddCostsAndCreateCostsContainer(costs,
                SystemsManager.Instance.MapManager.CityMap.ConstructionStorage.ConstructionInventory, false);
            return widgets;
        }

        /// <summary>
        /// Called directly from Initialize and as the cityMapSet handler; it replaces the takeoff
        /// manager that every other member reads.
        /// </summary>
        public void CityMapSet(MapInstance map)
        {
            takeoffManager = map.TakeoffManager;
        }
    }
}
