/*
 * Demand inventory for storage that only tracks which item types are accepted. It reports a large
 * count for accepted types and 0 for others. The capacity and stored-amount notifications are
 * ignored.
 */
using System.Collections.Generic;

namespace RalsaNo
{
    public class StorageDemandInventory : IDemandInventory
    {
        protected HashSet<ItemType> acceptedItems;

        public StorageDemandInventory(IEnumerable<ItemType> acceptedItems)
        {
            // Copying into a HashSet drops duplicates and keeps later accept/reject changes local.
            this.acceptedItems = new HashSet<ItemType>(acceptedItems);
        }

        public void SetCapacity(int capacity)
        {
        }

        public void ItemStored(int amount)
        {
        }

        public void ItemRemoved(int amount)
        {
        }

        public int GetItemCount(ItemType type)
        {
            if (!acceptedItems.Contains(type))
            {
                return 0;
            }
            //& Just high number
            return 999;
        }

        public void SetItemsStored(int amount)
        {
        }

        public void SetAcceptedItem(ItemType item, bool accepted)
        {
            if (accepted)
            {
                acceptedItems.Add(item);
            }
            else
            {
                acceptedItems.Remove(item);
            }
        }

        /// <summary>
        /// True only if every item type in the other inventory is accepted; an empty inventory
        /// returns true.
        /// </summary>
        public bool HasInventory(IReadOnlyInventory other)
        {
            foreach (IReadOnlyItemInstance item in other)
            {
                if (!acceptedItems.Contains(item.ItemType))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
