/*
 * Acts as a storage building backed by the map's shared storage. Arriving items are added to it
 * and items sent out are removed from it. InitAfterCaching binds that inventory, and before it
 * runs, OutputInventory and TotalInventory return null. Every item type is possible and allowed,
 * and no per-item allow list is kept.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentImporter : MapObjectComponentWithWindow, IOutputInventory, ITotalInventory, IStorageComponent, ISelectedWidget
    {
        protected ComponentConfigData configData;
        private Inventory storageInventory;
        public IReadOnlyInventory OutputInventory => storageInventory;
        public int OutputPriority => -5;
        public bool IsStorage => true;
        public IReadOnlyInventory TotalInventory => storageInventory;
        public float OrderValue => 3;

        private MapObjectComponentImporterState State => (MapObjectComponentImporterState)state;
		
        public MapObjectComponentImporter(MapObjectComponentImporterState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
        }

        public override void InitAfterCaching()
        {
            // The shared inventory is set before base.InitAfterCaching runs, so it is already in
            // place during the base initialization.
            storageInventory = Map.SharedStorageManager.SharedStorage;
            base.InitAfterCaching();
        }

        public void InputItemsArrived(IReadOnlyInventory inventory)
        {
            storageInventory.AddInventory(inventory);
        }

        public int SendFromOutput(ItemType item, int amount)
        {
            // Returns what RemoveItem returns for the shared inventory; TrySendItem reports this
            // same value.
            return storageInventory.RemoveItem(item, amount);
        }

        public bool IsPossibleItem(ItemType item)
        {
            return true;
        }

        public bool IsAllowItem(ItemType item)
        {
            return true;
        }

        public void SetAllowItem(ItemType item, bool allow)
        {
        }
        
        public UiWidgetBase CreateWidget()
        {
            return UiWidgetStorageScript.Create(this);
        }

        public int TrySendItem(ItemType item, int amount)
        {
            return SendFromOutput(item, amount);
        }

        public class ComponentConfigData : ComponentConfigDataBase, IHasEffectIcons
        {
            public IEnumerable<IIconTextSlabData> EffectIcons { get; protected set; }

            public ComponentConfigData(ConfigEntity config)
            {
            }
        }
    }
}
