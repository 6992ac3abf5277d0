/*
 * Stores items for a map object. One saved Inventory serves as both the output and the total
 * inventory, and a StorageDemandInventory advertises which item types it will take. Config tags
 * decide which types are possible, and per-item player choices in state, with a default, decide
 * which of those are allowed. Every path that changes the stored items also updates the demand
 * inventory, either by the moved amount or by resetting it to the recomputed total.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectComponentStorage : MapObjectComponentWithWindow, IOutputInventory, IStorageComponent
    {
        /// <summary>
        /// Built once per component from config: the set of non-global item types this storage
        /// could ever hold.
        /// </summary>
        public class ComponentConfigData : ComponentConfigDataBase
        {
            public HashSet<ItemType> possibleItems;

            public ComponentConfigData(ConfigEntity config)
            {
                possibleItems = new HashSet<ItemType>();
                var allows = ConfigUtils.ParseSet(config, ConfigConstants.PropertyAllow);
                var excludes = ConfigUtils.ParseSet(config, ConfigConstants.PropertyExclude);

                foreach (var item in TypesManager.Instance.GetAllEntities<ItemType>()) {
                    //skip globals
                    if (item.IsGlobal) continue;

                    // An empty allow set admits every tag; otherwise an item needs at least one
                    // allowed tag. Exclusion is checked afterwards, so an item tagged both allowed
                    // and excluded is dropped.
                    if (allows.Count > 0 && !item.HasAnyTag(allows))
                        continue;

                    if (excludes.Count > 0 && item.HasAnyTag(excludes))
                        continue;

                    possibleItems.Add(item);
                }
            }
        }

        protected ComponentConfigData configData;

        private Inventory storageInventory;
        private StorageDemandInventory requiredItems;

        private State.MapObjectComponentStorageState State => (State.MapObjectComponentStorageState)state;

        public MapObjectComponentStorage(State.MapObjectComponentStorageState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
            // The demand starts from the types allowed at construction; later toggles reach it
            // through SetAllowItem.
            requiredItems = new StorageDemandInventory(TypesManager.Instance.GetAllEntities<ItemType>().Where(x => !x.IsGlobal && IsAllowItem(x)));
            storageInventory = new Inventory(State.inventory);
        }

        public IReadOnlyInventory OutputInventory => storageInventory;
        public int OutputPriority => 0;
        public bool IsStorage => true;
        public IDemandInventory InputDemand => requiredItems;
        public IReadOnlyInventory InputInventory => null;
        public int InputPriority => 0;
        public IReadOnlyInventory TotalInventory => storageInventory;
        public float OrderValue => -1f;

        /// <summary>
        /// The demand inventory is told only the amount, not the type, so it tracks a total count.
        /// </summary>
        public void InputItemsArrived(ItemType item, int amount)
        {
            requiredItems.ItemStored(amount);
            storageInventory.AddItem(item, amount);
        }

        public int SendFromOutput(ItemType item, int amount)
        {
            var actuallyRemoved = storageInventory.RemoveItem(item, amount);
            requiredItems.ItemRemoved(actuallyRemoved);
            return actuallyRemoved;
        }
        
        /// <summary>
        /// GiveItems returns what did not fit. The demand is then reset to the sum of all stored
        /// amounts rather than adjusted by the amount moved.
        /// </summary>
        public Inventory AddItems(Inventory items)
        {
            var excess = GameUtils.GiveItems(storageInventory, items);
            var totalStored = storageInventory.Items.Select(x => x.Amount).Sum();
            requiredItems.SetItemsStored(totalStored);

            return excess;
        }

        public bool IsPossibleItem(ItemType item)
        {
            return configData.possibleItems.Contains(item);
        }

        /// <summary>
        /// Types that are not possible are always refused; for possible ones an explicit entry in
        /// allowedItems wins over defaultAllow.
        /// </summary>
        public bool IsAllowItem(ItemType item)
        {
            if (IsPossibleItem(item))
            {
                if (!State.allowedItems.ContainsKey(item.Id))
                {
                    return State.defaultAllow;
                }
                else
                {
                    return State.allowedItems[item.Id];
                }
            }
            
            return false;
        }

        public void SetAllowItem(ItemType item, bool allow)
        {
            State.allowedItems[item.Id] = allow;
            requiredItems.SetAcceptedItem(item, allow);
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetStorageScript.Create(this);
        }
        
        public void ReduceCostsPartial(Inventory remainingCosts)
        {
            // The copy keeps the costs as they were before RemoveInventory reduces them, and that
            // original amount is what is then taken out of storage.
            var remainingCopy = remainingCosts.MakeCopy();
            remainingCosts.RemoveInventory(storageInventory);
            GameUtils.RemoveCosts(storageInventory, remainingCopy, true);
            requiredItems.SetItemsStored(storageInventory.Items.Select(x => x.Amount).Sum());
        }

        /// <summary>
        /// Takes the whole amount without checking IsAllowItem or any capacity, and reports all of
        /// it as received.
        /// </summary>
        public int TryRecieveItem(ItemType item, int amount)
        {
            InputItemsArrived(item, amount);
            return amount;
        }
        
        public int TrySendItem(ItemType item, int amount)
        {
            return SendFromOutput(item, amount);
        }
    }
}
