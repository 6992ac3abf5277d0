/*
 * Performs item crafting for the player and counts how often each crafting type has been crafted,
 * which GetCraftingCosts uses to raise the price of repeat crafts. The serializable State holds
 * those counts keyed by crafting type id. PerformCraft first checks CanPerformCraft and then
 * removes the shared costs. It then gives the produced items and bumps the count. For upgrade
 * recipes it also swaps the equipped item for the produced one.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class CraftingManager
    {
        [Serializable]
        public class State
        {
            /// <summary>
            /// Crafting type id mapped to its number of completed crafts; an id is absent until its
            /// first craft.
            /// </summary>
            public Dictionary<int, int> craftedItems;

            public State()
            {
                craftedItems = new Dictionary<int, int>();
            }
        }

        public IContainer<CraftingType> AllCrafting => allCrafting;

        protected MyContainer<CraftingType> allCrafting;

        protected CraftingManager.State state;
        protected SystemsManager systemsManager;

        public CraftingManager(CraftingManager.State state, SystemsManager systemsManager)
        {
            this.systemsManager = systemsManager;
            this.state = state;

            allCrafting = new MyContainer<CraftingType>(TypesManager.Instance.GetAllEntities<CraftingType>());
        }

        public bool CanPerformCraft(CraftingType craftingType)
        {
            var craftingCosts = GetCraftingCosts(craftingType);
            if (craftingType.UpgradedItem != null)
            {
                // The costs may be the crafting type's own Costs object, so they are copied before
                // being changed. The amount GetOneIfEquipped reports is taken off the bill,
                // because PerformCraft replaces that equipped item rather than paying it from
                // storage.
                craftingCosts = craftingCosts.MakeCopy();
                craftingCosts.RemoveItem(craftingType.UpgradedItem, PlayerCharacter.Instance.GetOneIfEquipped(craftingType.UpgradedItem));
            }
            return GameUtils.HasSharedCosts(craftingCosts);
        }

        public bool PerformCraft(CraftingType craftingType)
        {
            if (CanPerformCraft(craftingType))
            {
                var craftingCosts = GetCraftingCosts(craftingType);
                int isEquippedAmount = 0;

                if (craftingType.UpgradedItem != null)
                {
                    craftingCosts = craftingCosts.MakeCopy();
                    isEquippedAmount = PlayerCharacter.Instance.GetOneIfEquipped(craftingType.UpgradedItem);
                    craftingCosts.RemoveItem(craftingType.UpgradedItem, PlayerCharacter.Instance.GetOneIfEquipped(craftingType.UpgradedItem));
                }

                if (!GameUtils.RemoveSharedCosts(craftingCosts))
                {
                    Utils.LogException("Tried to craft but not enough materials");
                    return false;
                }
                GameUtils.GivePlayerItems(craftingType.ProducedItems);
                // Counting only after a successful craft makes the next GetCraftingCosts call use
                // one more power of the multiplier.
                state.craftedItems[craftingType.Id] = state.craftedItems.GetOrDefault(craftingType.Id, 0) + 1;

                if (isEquippedAmount > 0)
                {
                    // The first produced item takes over the upgraded item's equipment slot.
                    PlayerCharacter.Instance.PlayerEquipment.ReplaceItem(craftingType.UpgradedItem, craftingType.ProducedItems.First().ItemType);
                    GameUtils.RemovePlayerCosts(craftingType.UpgradedItem, 1, false);
                }

                if (!craftingType.NoAnaltics)
                {
                    AnalyticsManager.LogCraftingComplete(craftingType);
                }
                PubsubManager.Instance.DispatchOnItemCrafted(craftingType, 1);
                return true;
            }
            return false;
        }

        // takes into account increasing cost
        public Inventory GetCraftingCosts(CraftingType craft)
        {
            // With a multiplier of 1 or no prior crafts, the base Costs object itself is returned,
            // not a copy, so callers must copy it before changing it. Otherwise costs scale by the
            // multiplier raised to the craft count; multiplier 1.5 after two crafts gives 2.25
            // times the base.
            if (craft.IncreasingCostsMul == 1 || !state.craftedItems.ContainsKey(craft.Id))
            {
                return craft.Costs;
            }

            Inventory costs = craft.Costs.MakeCopy();
            var multiplier = Mathf.Pow(craft.IncreasingCostsMul, state.craftedItems[craft.Id]);
            costs.Multiply(multiplier);            

            return costs;
        }
    }
}
