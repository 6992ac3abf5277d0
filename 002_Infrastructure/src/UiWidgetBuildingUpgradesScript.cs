using System.Collections.Generic;
using System.Linq;
using RalsaNo;
using TMPro;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Selected-object widget showing a building's upgrade level and a button buying the next
    /// upgrade; upgrades are bought in list order. The button hover shows the upgrade and its
    /// costs against the shared inventory.
    /// </summary>
    public class UiWidgetBuildingUpgradesScript : UiWidgetBase
    {
        [SerializeField]
        protected TextMeshProUGUI levelText = default;
        [SerializeField]
        protected TextButtonSlabScript upgradeButton = default;

        protected MapObjTypeComponentUpgradable upgradable;
        protected MapObject mapObject;
        protected HoverFromDelegate upgradeHover;

        /// <summary>
        /// Returns null for a building type without upgrades, so no widget is shown.
        /// </summary>
        public static UiWidgetBase Create(MapObjTypeComponentUpgradable upgradable, MapObject mapObject)
        {
            if (upgradable.Upgrades.Count == 0)
            {
                return null;
            }
            UiWidgetBuildingUpgradesScript newObj =
                Instantiate(
                    ResourceLoader<UiWidgetBuildingUpgradesScript>.GetResource(
                        "Prefabs/UiWidgets", "SelectedWidgetUpgrades", false));
            newObj.Initialize(upgradable, mapObject);
            return newObj;
        }

        public void Initialize(MapObjTypeComponentUpgradable upgradable, MapObject mapObject)
        {
            this.upgradable = upgradable;
            this.mapObject = mapObject;
            upgradeButton.Initialize(action: new UnityActions { onClick = UpgradeClicked });
            if (upgradeHover == null)
            {
                upgradeHover = upgradeButton.gameObject.AddComponent<HoverFromDelegate>();
            }
            upgradeHover.Initialize(GetUpgradeHover);
            Refresh();
        }

        /// <summary>
        /// The first upgrade in list order not owned yet, or null when all are owned.
        /// </summary>
        protected BuildingUpgradeType NextUpgrade =>
            upgradable.Upgrades.FirstOrDefault(x => !mapObject.MapInstance.UpgradesManager.IsUpgradeOwned(x, mapObject));

        /// <summary>
        /// The level is the number after the last '-' of the next upgrade's key minus one, or the
        /// number of the last upgrade when all are owned: with "mine-2" pending the level is 1.
        /// </summary>
        protected void Refresh()
        {
            var next = NextUpgrade;
            var shown = next ?? upgradable.Upgrades.Last();
            int level = int.Parse(shown.Key.Substring(shown.Key.LastIndexOf("-") + 1)) - (next != null ? 1 : 0);
            levelText.text = TextUtils.GetText("widgets.upgrades.level", level);
            upgradeButton.gameObject.SetActive(next != null);
            upgradeButton.Enabled = next != null && GameUtils.HasCosts(GameUtils.SharedInventory, next.Costs);
        }

        protected void UpgradeClicked()
        {
            var next = NextUpgrade;
            if (next != null && mapObject.MapInstance.UpgradesManager.PurchaseUpgrade(next, mapObject))
            {
                Refresh();
                PanelManagerScript.CloseHover();
                PubsubManager.Instance.DispatchBalanceDirty();
            }
        }

        protected IEnumerable<DisplayBuilderWidgetData> GetUpgradeHover()
        {
            var next = NextUpgrade;
            if (next == null)
            {
                return null;
            }
            var widgets = new List<DisplayBuilderWidgetData>();
            widgets.AddTitle(next.Name);
            widgets.AddText(next.Description);
            widgets.AddCostsAndCreateCostsContainer(next.Costs, GameUtils.SharedInventory);
            return widgets;
        }
    }
}
