using RalsaNo;
using TMPro;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Selected-object widget of a launcher: the carry weight it adds and the fuel it costs to
    /// launch, both after modifiers. Launching itself is done from the HUD.
    /// </summary>
    public class UiWidgetLaunchCityScript : UiWidgetBase
    {
        [SerializeField]
        protected TextMeshProUGUI weightText = default;
        [SerializeField]
        protected TextMeshProUGUI fuelText = default;

        public static UiWidgetBase Create(MapObjectComponentLauncher launcher)
        {
            UiWidgetLaunchCityScript newObj =
                Instantiate(
                    ResourceLoader<UiWidgetLaunchCityScript>.GetResource(
                        "Prefabs/UiWidgets", "SelectedWidgetLaunchCity", false));
            newObj.Initialize(launcher);
            return newObj;
        }

        public void Initialize(MapObjectComponentLauncher launcher)
        {
            var takeoffManager = launcher.MapObject.MapInstance.TakeoffManager;
            weightText.text = TextUtils.GetText("widgets.launch.weight", takeoffManager.GetCarryCapacity(launcher));
            fuelText.text = TextUtils.GetText("widgets.launch.fuel-cost", takeoffManager.GetLaunchCosts(launcher));
        }
    }
}
