/*
 * Keeps one inventory holding the summed contents of a set of inventories. Each item instance gets
 * a tracker that remembers the amount last applied to the sum. The tracker's update callback
 * applies only the difference, and removing the item subtracts the remembered amount. Inventories
 * are watched through their item added and removed events.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MultiInventorySystem
    {
        public class ItemInstanceInfo
        {
            public int prevAmount;
            public Action updateFunc;
        } 
        
        protected HashSet<IReadOnlyInventory> inventories;
        protected Inventory sumInventory;
        protected Dictionary<IReadOnlyItemInstance, ItemInstanceInfo> itemCacheInfos;

        public IReadOnlyInventory SumOfInventories => sumInventory;
        
        public MultiInventorySystem(Func<ItemInstance, string> textGetter = null)
        {
            inventories = new HashSet<IReadOnlyInventory>();
            sumInventory = new Inventory(new InventoryState(), textGetter);
            itemCacheInfos = new Dictionary<IReadOnlyItemInstance, ItemInstanceInfo>();
        }

        public void AddInventory(IReadOnlyInventory inventory)
        {
            inventories.Add(inventory);
            // Existing items are counted before the events are subscribed.
            foreach (var itemInstance in inventory)
            {
                ItemAdded(itemInstance.ItemType.Key, itemInstance);
            }

            inventory.onItemAdded += ItemAdded;
            inventory.onItemRemoved += ItemRemoved;
        }

        public void RemoveInventory(IReadOnlyInventory inventory)
        {
            // Unsubscribing first means item events raised after this point no longer reach this
            // system while its items are subtracted.
            inventory.onItemAdded -= ItemAdded;
            inventory.onItemRemoved -= ItemRemoved;
            
            inventories.Remove(inventory);
            foreach (var itemInstance in inventory)
            {
                ItemRemoved(itemInstance.ItemType.Key, itemInstance);
            }
        }

        protected void ItemAdded(string itemKey, IReadOnlyItemInstance itemInstance)
        {
            ItemInstanceInfo instanceInfo = new ItemInstanceInfo();
            // Applies only the change since the last update: going from 5 to 3 gives a diff of -2,
            // which removes 2. A diff of 0 takes the RemoveItem branch with 0.
            instanceInfo.updateFunc = () =>
            {
                int diff = itemInstance.Amount - instanceInfo.prevAmount;
                if (diff > 0)
                {
                    sumInventory.AddItem(itemInstance.ItemType, diff);
                }
                else
                {
                    sumInventory.RemoveItem(itemInstance.ItemType, -diff);
                }

                instanceInfo.prevAmount = itemInstance.Amount;
            };
            instanceInfo.prevAmount = 0;
            itemCacheInfos[itemInstance] = instanceInfo;
            itemInstance.onUpdated += instanceInfo.updateFunc;
            // This first run starts from prevAmount 0, so it adds the full current amount.
            instanceInfo.updateFunc();
        }
        
        protected void ItemRemoved(string itemKey, IReadOnlyItemInstance itemInstance)
        {
            ItemInstanceInfo cacheInfo = itemCacheInfos[itemInstance];
            itemInstance.onUpdated -= cacheInfo.updateFunc;
            // Subtracts the amount last applied to the sum, matching what this tracker added.
            sumInventory.RemoveItem(itemInstance.ItemType, cacheInfo.prevAmount);
            itemCacheInfos.Remove(itemInstance);
        }
    }
}
