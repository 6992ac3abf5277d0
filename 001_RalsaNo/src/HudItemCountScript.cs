/*
 * Shows a HUD row of item counts, one slab per item listed under the itemcount entry of the HUD
 * config. Initialize must run first. It takes the inventory and balance systems, rebuilds the
 * slabs and fills them once. After that, Unity's Update refreshes every slab each frame from the
 * total inventory count, formatted by the balance system.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalsaNo
{
    public class HudItemCountScript : MonoBehaviour
    {
        #region definitions

        [SerializeField] private Transform slabsParent;
        [SerializeField] private ItemCountSlabScript slabPrefab;

        #endregion


        #region members

        protected TotalInventorySystem totalInventory;
        protected EconomyBalanceSystem balanceSystem;
        protected Dictionary<ItemType, ItemCountSlabScript> slabs = new Dictionary<ItemType, ItemCountSlabScript>();

        #endregion

        protected void Update()
        {
            UpdateSlabs();
        }

        public void Initialize(SystemsManager systemsManager)
        {
            totalInventory = systemsManager.TotalInventory;
            balanceSystem = systemsManager.EconomyBalanceSystem;

            // Clears any slabs already under the parent, so calling Initialize again rebuilds the
            // row instead of adding to it.
            slabsParent.DestroyChildren();
            var countConfigs = GameConfig.Config.GetChild("config.hud", false).ParseDictionary<ConfigEntity>("itemcount");
            foreach (var countConfig in countConfigs.Values)
            {
                var item = TypesManager.Instance.GetByKey<ItemType>(countConfig.Key);
                var countType = countConfig.GetValue<string>("type");
                var slab = slabPrefab.InstantiateChild(slabsParent);
                // Keyed by item, so each slab can be looked up by the item whose count it shows.
                slabs[item] = slab;
                slab.Initialize(item, countType);
            }
            // Fills the numbers right away instead of waiting for the next Update.
            UpdateSlabs();
        }

        protected void UpdateSlabs()
        {
            foreach (var slabPair in slabs)
            {
                var total = totalInventory.TotalInventory.GetItemCount(slabPair.Key);
                slabPair.Value.SetNumbers(balanceSystem, total);
            }
        }
    }
}
