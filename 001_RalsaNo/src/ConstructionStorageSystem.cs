/*
 * Tracks the building storages on the map and exposes one combined inventory for construction.
 * That inventory sums the shared map storage, each storage component's total inventory and the
 * player character's inventory once it is set. Storage components are added and removed through
 * the handler registered with the objects manager. RemoveCosts pays a bill in a fixed order:
 * global items go through GameUtils, the rest comes from the player's inventory, and whatever is
 * still owed is passed to the storage components.
 */
using Infrastructure;
using RalsaNo.State;
using System.Linq;
using System.Collections.Generic;

namespace RalsaNo
{
    public class ConstructionStorageSystem
    {
        public IReadOnlyInventory ConstructionInventory => sumInventory.SumOfInventories;

        protected MapInstance map;

        protected HashSet<MapObjectComponentStorage> storageComponents;
        protected MultiInventorySystem sumInventory;

        public ConstructionStorageSystem(MapInstance map)
        {
            this.map = map;

            storageComponents = new HashSet<MapObjectComponentStorage>();
            sumInventory = new MultiInventorySystem();
            sumInventory.AddInventory(map.SharedStorageManager.SharedStorage);

            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentStorage>(AddStorage, RemoveStorage);

            PubsubManager.Instance.playerCharacterSet += PlayerCharacterSet;
        }

        public void RemoveCosts(IReadOnlyInventory costs)
        {
            // Works on a copy so the caller's costs are left untouched; iterating over ToArray
            // lets the loop remove entries from that copy as it goes.
            Inventory remainingCosts = costs.MakeCopy();

            foreach (var item in remainingCosts.ToArray())
            {
                if (item.ItemType.IsGlobal)
                {
                    GameUtils.RemoveCosts(null, item.ItemType, item.Amount);
                    remainingCosts.RemoveItem(item.ItemType, item.Amount);
                }
                else
                {
                    // The player may hold less than the amount, so only what was actually removed
                    // is deducted; a cost of 10 with 4 in the inventory leaves 6 owed.
                    int removed = PlayerCharacter.Instance.Inventory.RemoveItem(item.ItemType, item.Amount);
                    remainingCosts.RemoveItem(item.ItemType, removed);
                }
            }

            // Each storage component receives the same remaining-costs inventory, one after
            // another.
            foreach (MapObjectComponentStorage storage in storageComponents)
            {
                storage.ReduceCostsPartial(remainingCosts);
            }
        }

        public void RemoveCosts(ItemType item, int amount)
        {
            Inventory costs = new Inventory();
            costs.AddItem(item, amount);
            RemoveCosts(costs);
        }

        protected void AddStorage(MapObjectComponentStorage component)
        {
            storageComponents.Add(component);
            sumInventory.AddInventory(component.TotalInventory);
        }

        protected void RemoveStorage(MapObjectComponentStorage component)
        {
            storageComponents.Remove(component);
            sumInventory.RemoveInventory(component.TotalInventory);
        }

        protected void PlayerCharacterSet(PlayerCharacter player)
        {
            // Runs each time the player character is set, adding that player's inventory to the
            // sum.
            sumInventory.AddInventory(player.Inventory);
        }
    }
}
