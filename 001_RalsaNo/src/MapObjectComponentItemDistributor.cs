/*
 * Lets a building accept delivered items as an input, with a range and a set of receiver tags read
 * from config. The demand it reports and the handling of arrivals are supplied from outside
 * through Initialize as delegates. Each delegate is called with this distributor.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectComponentItemDistributor : MapObjectComponent, IInputInventory
    {
        protected ComponentConfigData configData;

        public float Range => configData.range;
        public HashSet<string> ReceiverTags => configData.receiverTags;

        private Func<MapObjectComponentItemDistributor, IDemandInventory> getDemandInventory;

        /// <summary>
        /// Demand is the empty inventory while the object is disabled, or before a getter has been
        /// supplied, in which case it is also logged. Otherwise the getter computes the demand for
        /// this distributor on every read.
        /// </summary>
        public IDemandInventory InputDemand
        {
            get
            {
                if (!Map.DisableSystem.IsObjectEnabled(MapObject))
                {
                    return Inventory.EmptyInventory;
                }
                if (getDemandInventory == null)
                {
                    Debug.LogException(new LoggedException("Distributor has no demand inventory getter"));
                    return Inventory.EmptyInventory;
                }
                return getDemandInventory(this);
            }
        }
        public IReadOnlyInventory InputInventory => null;
        public int InputPriority => 1;
        public event Action<MapObjectComponentItemDistributor, ItemType, int> onItemsArrived;

        private MapObjectComponentItemDistributorState State => (MapObjectComponentItemDistributorState)state;
		
        public MapObjectComponentItemDistributor(MapObjectComponentItemDistributorState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
        }
        
        /// <summary>
        /// Both delegates replace whatever was set before, including any event subscribers, because
        /// the event field is assigned rather than added to.
        /// </summary>
        public void Initialize(Func<MapObjectComponentItemDistributor, IDemandInventory> getDemandInventory, Action<MapObjectComponentItemDistributor, ItemType, int> onItemsArrived)
        {
            this.getDemandInventory = getDemandInventory;
            this.onItemsArrived = onItemsArrived;
        }

        public void InputItemsArrived(ItemType item, int amount)
        {
            if (onItemsArrived == null)
            {
                Debug.LogException(new LoggedException("Distributor received items but has no callback"));
                return;
            }
            // Passing this lets one handler serve several distributors and tell them apart.
            onItemsArrived(this, item, amount);
        }

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public float range;
            public HashSet<string> receiverTags;
            
            public ComponentConfigData(ConfigEntity config)
            {
                range = config.GetValue<float>(ConfigConstants.PropertyRange);
                receiverTags = ConfigUtils.ParseSet(config, ConfigConstants.PropertyReceiverTags);
            }
        }
    }
}
