/*
 * Panel listing the items in a storage component's total inventory, with per-item send actions
 * that go through the storage's TrySendItem. Each Initialize replaces the previous container
 * adapter, and OnDestroy destroys the current adapter. The most that can be sent of an item is its
 * count in that inventory.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UiWidgetStorageScript : UiWidgetBase
    {
        [SerializeField]
        protected IconTextAutoListScript itemsList;

        protected IStorageComponent storage;

        protected ContainerAdapter<IReadOnlyItemInstance, IIconTextSlabData> containerAdapter;

        public static UiWidgetStorageScript Create(IStorageComponent storage)
        {
            UiWidgetStorageScript newObj =
                Instantiate(
                    ResourceLoader<UiWidgetStorageScript>.GetResource(
                        "Prefabs/UiWidgets", "SelectedWidgetStorage", false));
            newObj.Initialize(storage);
            return newObj;
        }

        protected void OnDestroy()
        {
            DestroyContainer();
        }

        public void Initialize(IStorageComponent storage)
        {
            Unregister();

            this.storage = storage;

            // The old adapter is destroyed before a new one is created over the new inventory, so
            // reinitializing leaves only one adapter alive.
            DestroyContainer();

            this.containerAdapter = new ContainerAdapter<IReadOnlyItemInstance, IIconTextSlabData>(storage.TotalInventory);
            this.itemsList.Initialize(containerAdapter);
            this.itemsList.getActions = (x) => GetItemSendActions(x, storage.TrySendItem);
            this.itemsList.ResetDisplay();

            // This runs on every Initialize, so opening a storage panel again enqueues the mission
            // again.
            SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission("grab-items");

            Register();
        }

        protected void DestroyContainer()
        {
            containerAdapter?.Destroy();
            containerAdapter = null;
        }
        
        protected override int GetMaxSendAmount(ItemType itemType)
        {
            return storage.TotalInventory.GetItemCount(itemType);
        }

    }
}
