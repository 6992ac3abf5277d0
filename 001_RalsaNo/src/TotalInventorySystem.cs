/*
 * Presents one summed, read-only inventory made from the global storage and the current city map's
 * construction inventory. When a new city map is set, the old construction inventory is removed
 * from the sum and the new one is added.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class TotalInventorySystem
    {
        public IReadOnlyInventory TotalInventory => inventoriesContainer.SumOfInventories;
        
        protected EconomyBalanceSystem balanceSystem;
        
        protected MultiInventorySystem inventoriesContainer;
        
        protected MapInstance cityMap;

        protected bool first = true;

        public TotalInventorySystem(GlobalStorageSystem globalStorage, EconomyBalanceSystem balanceSystem, MapManager mapManager, PubsubManager pubsubManager)
        {
            this.balanceSystem = balanceSystem;
            
            // GetItemText is passed in to format each item as its bare amount.
            inventoriesContainer = new MultiInventorySystem(GetItemText);
            AddInventory(globalStorage.GlobalInventory);
            // This covers a city map that already exists when the system is built; later maps
            // arrive through the cityMapSet event.
            if (mapManager.CityMap != null)
                CityMapSet(mapManager.CityMap);
            
            pubsubManager.cityMapSet += CityMapSet;
        }
        
        public void Simulate(float deltaTime)
        {
            
        }

        protected void AddInventory(IReadOnlyInventory other)
        {
            inventoriesContainer.AddInventory(other);
        }

        protected void RemoveInventory(IReadOnlyInventory other)
        {
            inventoriesContainer.RemoveInventory(other);
        }
        protected string GetItemText(ItemInstance itemInstance)
        {
            return itemInstance.Amount.ToString();
        }
        protected void CityMapSet(MapInstance newMap)
        {
            if (cityMap != null)
            {
                // The previous map's construction inventory is removed first, so only one
                // construction inventory is ever in the sum.
                RemoveInventory(cityMap.ConstructionStorage.ConstructionInventory);
            }
            AddInventory(newMap.ConstructionStorage.ConstructionInventory);
            cityMap = newMap;
        }
    }
}
