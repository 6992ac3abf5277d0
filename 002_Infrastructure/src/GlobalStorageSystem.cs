using System;
using System.Collections.Generic;
using RalsaNo;
using RalsaNo.State;

namespace Infrastructure
{
    /// <summary>
    /// Holds the global items (workers, research points, fuel and the like) shared by the whole
    /// game, their capacity, and the free buildings the player may place without paying.
    /// Capacity is the sum of the global-capacity modifiers and the storage of every
    /// MapObjectComponentGlobalStorage on the city map; it is rebuilt from those on every load, so
    /// only the items and the free buildings are saved.
    /// </summary>
    public class GlobalStorageSystem
    {
        [Serializable]
        public class State
        {
            public InventoryState globalInventory;
            /// <summary>
            /// Free buildings per construction type id; each entry is one free building holding the
            /// ids of the bonus upgrades it comes with.
            /// </summary>
            public Dictionary<int, List<HashSet<int>>> freeBuildings;

            public State()
            {
                globalInventory = new InventoryState();
                freeBuildings = new Dictionary<int, List<HashSet<int>>>();
            }
        }

        protected State state;
        protected Inventory globalInventory;
        /// <summary>
        /// Capacity per item. An item once given capacity keeps its entry even when the capacity
        /// falls to zero, so it stays capped; items never named by any source have no cap.
        /// </summary>
        protected Dictionary<ItemType, int> capacity = new Dictionary<ItemType, int>();
        protected MapInstance cityMap;

        public IReadOnlyInventory GlobalInventory => globalInventory;

        public GlobalStorageSystem(State state)
        {
            this.state = state;
            globalInventory = new Inventory(state.globalInventory);
            // A save may hold items that are no longer global after a data change; they are dropped.
            globalInventory.VerifyOnlyGlobals();

            PubsubManager.Instance.cityMapSet += CityMapSet;
        }

        /// <summary>
        /// Nothing to advance per frame: items, capacity and free buildings change only through the
        /// calls below and the storage components' add and remove handlers.
        /// </summary>
        public void Simulate(float deltaTime)
        {
        }

        /// <summary>
        /// Adds as much of amount as the capacity leaves room for and returns what was added.
        /// </summary>
        public int AddItem(ItemType item, int amount)
        {
            int limit = GetGlobalLimit(item);
            if (limit >= 0)
            {
                amount = Math.Min(amount, Math.Max(0, limit - globalInventory.GetItemCount(item)));
            }

            if (amount <= 0)
            {
                return 0;
            }

            globalInventory.AddItem(item, amount);
            return amount;
        }

        /// <summary>
        /// Returns the amount actually removed, which is less than asked when there is not enough.
        /// </summary>
        public int RemoveItem(ItemType item, int amount)
        {
            return globalInventory.RemoveItem(item, amount);
        }

        /// <summary>
        /// Returns the capacity of a global item, or -1 when the item has no cap.
        /// </summary>
        public int GetGlobalLimit(ItemType item)
        {
            if (!capacity.TryGetValue(item, out int limit))
            {
                return -1;
            }

            return limit;
        }

        /// <summary>
        /// True when more is held than the capacity allows, e.g. after a storage building was
        /// removed.
        /// </summary>
        public bool IsExceededCapacity(ItemType item)
        {
            int limit = GetGlobalLimit(item);
            return limit >= 0 && globalInventory.GetItemCount(item) > limit;
        }

        public void AddGlobalCapacity(Inventory add)
        {
            ChangeCapacity(add, 1);
        }

        public void RemoveGlobalCapacity(Inventory remove)
        {
            ChangeCapacity(remove, -1);
        }

        public void AddFreeBuilding(ConstructionType construction, int amount)
        {
            if (!state.freeBuildings.TryGetValue(construction.Id, out var list))
            {
                list = new List<HashSet<int>>();
                state.freeBuildings[construction.Id] = list;
            }

            for (int i = 0; i < amount; i++)
            {
                list.Add(new HashSet<int>());
            }
        }

        public int GetFreeBuildingsAmount(ConstructionType construction)
        {
            if (!state.freeBuildings.TryGetValue(construction.Id, out var list))
            {
                return 0;
            }

            return list.Count;
        }

        /// <summary>
        /// Takes one free building of the type and returns the ids of the upgrades it brings, or
        /// null when there is none left.
        /// </summary>
        public HashSet<int> PopFreeBuilding(ConstructionType construction)
        {
            if (!state.freeBuildings.TryGetValue(construction.Id, out var list) || list.Count == 0)
            {
                return null;
            }

            var upgrades = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            if (list.Count == 0)
            {
                state.freeBuildings.Remove(construction.Id);
            }

            return upgrades;
        }

        protected void ChangeCapacity(IReadOnlyInventory change, int sign)
        {
            foreach (var item in change.Items)
            {
                int current = capacity.TryGetValue(item.ItemType, out int value) ? value : 0;
                capacity[item.ItemType] = current + sign * item.Amount;
            }
        }

        /// <summary>
        /// Raised before the new map caches its objects, so the handler sees every storage
        /// component of the map as it is added.
        /// </summary>
        protected void CityMapSet(MapInstance map)
        {
            if (cityMap != null)
            {
                foreach (var storage in cityMap.ObjectsManager.GetAllComponentsOfType<MapObjectComponentGlobalStorage>())
                {
                    StorageRemoved(storage);
                }
                cityMap.ObjectsManager.RemoveComponentHandler<MapObjectComponentGlobalStorage>(StorageAdded, StorageRemoved);
            }

            cityMap = map;
            cityMap.ObjectsManager.RegisterComponentHandler<MapObjectComponentGlobalStorage>(StorageAdded, StorageRemoved);
        }

        protected void StorageAdded(MapObjectComponentGlobalStorage storage)
        {
            ChangeCapacity(storage.GlobalStorage, 1);
        }

        protected void StorageRemoved(MapObjectComponentGlobalStorage storage)
        {
            ChangeCapacity(storage.GlobalStorage, -1);
        }
    }
}
