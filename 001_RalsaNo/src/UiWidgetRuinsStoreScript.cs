/*
 * Selection panel for a ruin store. It shows the remaining charges, opens a crafting window
 * limited to the store's recipes, and can scrap the ruin, turning each remaining charge into loot
 * dropped at the player's position.
 */
using System.Collections.Generic;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace RalsaNo
{
    public class UiWidgetRuinsStoreScript : UiWidgetBase
    {
        [SerializeField]
        protected TextButtonSlabScript openStoreButton;
        
        [SerializeField]
        protected TextButtonSlabScript scrapButton;

        [SerializeField]
        protected TextMeshProUGUI chargesText;

        protected MapObjectComponentRuinStore storeComponent;

        public static UiWidgetRuinsStoreScript Create(
            MapObjectComponentRuinStore storeComponent)
        {
            UiWidgetRuinsStoreScript newObj =
                Instantiate(
                    ResourceLoader<UiWidgetRuinsStoreScript>.GetResource(
                        "Prefabs/UiWidgets", "SelectedWidgetRuinsStore", false));
            newObj.Initialize(storeComponent);
            return newObj;
        }

        public void Initialize(MapObjectComponentRuinStore storeComponent)
        {
            Unregister();

            this.storeComponent = storeComponent;
            // The charge count is formatted against a required amount of 1.
            this.chargesText.text = TextUtils.GetText("windows.crafting.charges",
                GameUtils.GetTextRedIfNotENough(storeComponent.GetCharges(), 1));
            GameExtensionUtils.SetActionOnly(openStoreButton, OpenStoreWindow);
            GameExtensionUtils.SetActionOnly(scrapButton, ScrapRuins);
            // Scrap can be clicked only while charges remain. The text and the button state are
            // set once here and are not refreshed afterwards.
            scrapButton.Enabled = storeComponent.GetCharges() > 0;
        }

        private void OpenStoreWindow()
        {
            // Collects every recipe from every set of the store, together with the recipes'
            // categories. The hash sets remove duplicates, and the crafting window shows only
            // these recipes.
            var cats = new HashSet<CraftingCategoryType>();
            var types = new HashSet<CraftingType>();
            var sets = storeComponent.GetSets();
            foreach (var set in sets)
            {
                var entries = storeComponent.GetSetEntries(set);
                foreach (var val in entries)
                {
                    types.Add(val);
                    cats.Add(val.Category);
                }
            }
            SystemsManager.Instance.PanelManager.OpenCraftingWindowSpecific(cats, types,  storeComponent, true);
        }
        
        private void ScrapRuins()
        {
            // Loops while DecreaseCharge reports success, generating one loot roll per charge and
            // dropping it at the player unit's center on that unit's map.
            while (storeComponent.DecreaseCharge())
            {
                var loot = storeComponent.LootSet.GenerateLoot(null);
                PlayerCharacter.Instance.PlayerUnit.MapInstance.LootPickupSystem.AddLoot(loot, PlayerCharacter.Instance.PlayerUnit.CenterPosition);

                SystemsManager.Instance.PanelManager.ClosePanel();
            }
        }
    }
}
