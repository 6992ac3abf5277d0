/*
 * Loot set that draws a number of item types by weight and gives each a random amount. The type
 * count comes from count-chances, or is 1 when that table is empty. Amounts come from per-item
 * ranges that default to 1. Without multiples, each drawn type is removed from a working copy of
 * the weights, so a type appears at most once. When the options run out, generation stops early
 * with a warning and returns what was collected.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class LootSetItemsScaling : LootSetBase
    {
        protected string path;

        public Dictionary<ItemType, float> ItemChances { get; protected set; }
        public Dictionary<int, float> ItemTypeAmountChances { get; protected set; }
        public Dictionary<ItemType, RangeValue> PerItemAmounts { get; protected set; }

        public bool AllowMultiples { get; protected set; }

        public LootSetItemsScaling(ConfigEntity config)
        {
            path = config.ConfigPath;

            ItemChances = ConfigUtils.ParseDictionarySpecificKey<ItemType, float>(config, "item-chances");
            ItemTypeAmountChances = ConfigUtils.ParseDictionarySpecificKey<int, float>(config, "count-chances");
            PerItemAmounts = ConfigUtils.ParseDictionarySpecificKey<ItemType, RangeValue>(config, "item-amounts");
            AllowMultiples = config.GetValueOrDefault<bool>("multiples", false);

            // Every item listed in item-amounts without a configured chance gets a default weight
            // of 1.
            foreach (KeyValuePair<ItemType, RangeValue> item in PerItemAmounts)
            {
                if (!ItemChances.ContainsKey(item.Key))
                {
                    ItemChances[item.Key] = 1;
                }
            }
        }

        /// <summary>
        /// Builds a single-item set in code: that item with weight 1, exactly one draw, and the
        /// given amount range.
        /// </summary>
        public LootSetItemsScaling(ItemType item, RangeValue amount)
        {
            path = "not-created-from-config";

            ItemChances = new Dictionary<ItemType, float>() { { item, 1 } };
            ItemTypeAmountChances = new Dictionary<int, float>();

            PerItemAmounts = new Dictionary<ItemType, RangeValue>() { { item, amount } };
            AllowMultiples = false;
        }

        public override Inventory GenerateLoot(ILootSetGenParams genParams)
        {
            // No weighted items means empty loot, before any count is drawn.
            if (ItemChances.Count == 0)
            {
                return new Inventory();
            }

            int itemCount = ItemTypeAmountChances.Count == 0 ? 1 : Utils.GetRandomByChances(ItemTypeAmountChances);
            Inventory resultInventory = new Inventory();

            //< duplicate set so we can remove items
            Dictionary<ItemType, float> itemChancesCopy = new Dictionary<ItemType, float>(ItemChances);

            while (itemCount > 0)
            {
                // Example: a count of 3 with only 2 item types and no multiples yields 2 types,
                // then logs the missing 1.
                if (itemChancesCopy.Count == 0)
                {
                    Debug.LogWarning("Loot set " + path + " didn't have enough options. Selected: " + resultInventory.TypesCount + ", missing " + itemCount);
                    return resultInventory;
                }

                ItemType itemType = Utils.GetRandomByChances(itemChancesCopy);

                if (itemType == null)
                {
                    Debug.LogWarning("Loot set " + path + " random returned null. Selected: " + resultInventory.TypesCount + ", missing " + itemCount);
                    return resultInventory;
                }

                //< Round amount to random int
                int amount = Utils.RoundToRandomInt(PerItemAmounts.GetOrDefaultFunc(itemType,() => { return new RangeValue(1); }).GetRandomFloat(null));
                resultInventory.AddItem(itemType, amount);

                //< If multiples are not allowed remove the item from the selections
                if (!AllowMultiples)
                {
                    itemChancesCopy.Remove(itemType);
                }

                itemCount--;
            }

            return resultInventory;
        }
    }
}
