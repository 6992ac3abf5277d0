/*
 * Lets a construction site act as an item input: it reports a demand inventory and forwards
 * arriving items to a callback. Both are supplied later through Initialize. Until then the demand
 * is the empty inventory, and arrivals are only logged.
 */
using System;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectComponentConstructionYard : MapObjectComponent, IInputInventory
    {
        private Inventory demandInventory;
        public event Action<ItemType, int> onItemsArrived;

        /// <summary>
        /// Demand is reported only while Map.DisableSystem treats the object as enabled; a disabled
        /// yard asks for nothing.
        /// </summary>
        public IDemandInventory InputDemand => Map.DisableSystem.IsObjectEnabled(MapObject)
            ? demandInventory 
            : Inventory.EmptyInventory;
        public IReadOnlyInventory InputInventory => null;
        public int InputPriority => 1;

        private MapObjectComponentConstructionYardState State => (MapObjectComponentConstructionYardState)state;
		
        public MapObjectComponentConstructionYard(MapObjectComponentConstructionYardState state, MapObject obj) : base(state, obj)
        {
            demandInventory = Inventory.EmptyInventory;
        }

        public void Initialize(Inventory demandInventory, Action<ItemType, int> onItemsArrived)
        {
            this.demandInventory = demandInventory;
            this.onItemsArrived = onItemsArrived;
        }

        public void InputItemsArrived(ItemType item, int amount)
        {
            if (onItemsArrived == null)
            {
                Debug.LogException(new LoggedException("Construction yard received items but has no callback"));
                return;
            }
            onItemsArrived(item, amount);
        }
    }
}
