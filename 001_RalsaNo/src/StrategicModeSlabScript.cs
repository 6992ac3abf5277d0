/*
 * Fills one strategic view slab for a map object: its icon, a level badge, hover text and a button
 * for the next upgrade not yet owned. Initialize can run again on the same slab, and DoUpgrade
 * does so after a purchase. On a repeat run it reuses the hover component and replaces the level
 * image.
 */
namespace RalsaNo
{
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;
    using UnityEngine;
    using UnityEngine.UI;

    public class StrategicModeSlabScript : MonoBehaviour
    {
        [SerializeField]
        private Image buildingImage;

        [SerializeField]
        private HoverFromKey buildingHover;

        [SerializeField]
        protected Button upgradeButton;

        protected HoverFromDelegate upgradeButtonHover;

        protected MapObject obj;

        private Image levelImage;

        public void Initialize(MapObject obj)
        {
            this.obj = obj;
            MapObjTypeComponentUpgradable comp = obj.Type.TypeComponents.GetComponentOfType<MapObjTypeComponentUpgradable>();
            // The slab hides itself when the type has no upgradable component or an empty upgrade
            // list, and the rest of the setup is then skipped.
            this.gameObject.SetActive(comp != null && comp.Upgrades.Count > 0);
            if (this.upgradeButtonHover == null)
            {
                this.upgradeButtonHover = this.upgradeButton.gameObject.AddComponent<HoverFromDelegate>();
            }

            if (this.gameObject.activeSelf)
            {
                // Find next upgrade.
                BuildingUpgradeType nextUpgrade = comp.Upgrades.FirstOrDefault(x => !this.obj.MapInstance.UpgradesManager.IsUpgradeOwned(x, this.obj));
                // When no upgrade is left unowned, the button is hidden.
                this.upgradeButton.gameObject.SetActive(nextUpgrade != null);
                this.upgradeButtonHover.Initialize(() => this.GetUpgradeHover(nextUpgrade));
                this.upgradeButton.SetOnClick(() => this.DoUpgrade(nextUpgrade));

                Sprite spr = obj.Type.GetSmallIcon();
                this.buildingImage.sprite = spr;

                // The level comes from the number after the last '-' in an upgrade key. With
                // upgrades ending in -1, -2 and -3: owning -1 makes -2 next, giving -1+2 = 1;
                // owning all takes -3, giving -1+1+3 = 3; owning none gives 0.
                int level = -1;
                if (nextUpgrade == null)
                {
                    nextUpgrade = comp.Upgrades.Last();
                    level++;
                }
                level += int.Parse(nextUpgrade.Key.Substring(nextUpgrade.Key.LastIndexOf("-") + 1));
                Sprite levelSpr = GameUtils.GetLevelSprite(level);
                // Removes the badge left by an earlier Initialize before adding a new one.
                if (this.levelImage != null)
                {
                    Destroy(this.levelImage.gameObject);
                    this.levelImage = null;
                }
                if (levelSpr != null)
                {
                    this.levelImage = buildingImage.transform.CreateOntopImage(levelSpr);
                }

                this.buildingHover.textBody = obj.Name + " " + TextUtils.GetText("widgets.upgrades.level", level);
            }
        }

        protected List<DisplayBuilderWidgetData> GetUpgradeHover(BuildingUpgradeType upgrade)
        {
            List<DisplayBuilderWidgetData> builder = new List<DisplayBuilderWidgetData>();
            builder.AddTitle(TextUtils.GetText("general.upgrade-to", upgrade.Name));
            builder.AddText(upgrade.Description);
            builder.AddCostsAndCreateCostsContainer(upgrade.Costs, GameUtils.SharedInventory);

            return builder;
        }

        protected void DoUpgrade(BuildingUpgradeType upgrade)
        {
            // On success the slab is rebuilt for the new level and next upgrade. The hover is
            // closed because it still describes the upgrade just bought.
            bool success = this.obj.MapInstance.UpgradesManager.PurchaseUpgrade(upgrade, this.obj);
            if (success)
            {
                this.Initialize(this.obj);
                PanelManagerScript.CloseHover();
            }
        }
    }
}
