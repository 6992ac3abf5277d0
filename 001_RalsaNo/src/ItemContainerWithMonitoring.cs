/*
 * Mirrors the counts of a fixed set of item types from a monitored inventory into its own
 * ItemInstance objects, which enumeration hands out. Adding or removing handlers on either event
 * runs CheckRegisterNeeded. It hooks ItemAdded and ItemRemoved to the inventory while any handler
 * is stored, and unhooks them once both sets are empty. ItemAdded copies an instance's amount into
 * the matching own entry and attaches one onUpdated handler per instance. ItemRemoved zeroes that
 * entry, and types outside the set are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class ItemContainerWithMonitoring : IContainer<IReadOnlyItemInstance>
    {
        /// <summary>
        /// A HashSet stores a given delegate once, so adding the same handler twice takes only one
        /// removal to drop it.
        /// </summary>
        protected HashSet<Action<string, IReadOnlyItemInstance>> _onItemAdded = new HashSet<Action<string, IReadOnlyItemInstance>>();
        protected HashSet<Action<string, IReadOnlyItemInstance>> _onItemRemoved = new HashSet<Action<string, IReadOnlyItemInstance>>();
        protected Dictionary<ItemType, ItemInstance> items = new Dictionary<ItemType, ItemInstance>();
        protected IReadOnlyInventory monitoredInventory;
        /// <summary>Monitored instances that already carry the update handler.</summary>
        protected HashSet<IReadOnlyItemInstance> watchedInstances = new HashSet<IReadOnlyItemInstance>();
        /// <summary>
        /// True while ItemAdded and ItemRemoved are subscribed to monitoredInventory; it stops
        /// CheckRegisterNeeded from hooking them twice.
        /// </summary>
        protected bool registered;

        public ItemContainerWithMonitoring(IReadOnlyInventory monitoredInventory, IEnumerable<ItemType> itemTypes)
        {
            this.monitoredInventory = monitoredInventory;
            foreach (var itemType in itemTypes)
            {
                // Counts are read once here and are kept current only while registered. A repeated
                // item type overwrites its entry instead of throwing.
                items[itemType] = new ItemInstance(new ItemInstanceState(itemType.Id, monitoredInventory.GetItemCount(itemType)));
            }
        }

        public event Action<string, IReadOnlyItemInstance> onItemAdded
        {
            add
            {
                _onItemAdded.Add(value);
                CheckRegisterNeeded();
            }
            remove
            {
                _onItemAdded.Remove(value);
                CheckRegisterNeeded();
            }
        }

        public event Action<string, IReadOnlyItemInstance> onItemRemoved
        {
            add
            {
                _onItemRemoved.Add(value);
                CheckRegisterNeeded();
            }
            remove
            {
                _onItemRemoved.Remove(value);
                CheckRegisterNeeded();
            }
        }

        public IEnumerator<IReadOnlyItemInstance> GetEnumerator()
        {
            return items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected void ItemAdded(string key, IReadOnlyItemInstance item)
        {
            ItemInstance myInstance = items.GetOrDefault(item.ItemType);
            if (myInstance != null)
            {
                // Add returns false for an instance already watched, so repeated RefreshValues
                // runs never stack a second onUpdated handler on it.
                if (watchedInstances.Add(item))
                {
                    item.onUpdated += () =>
                    {
                        myInstance.SetAmount(item.Amount);
                    };
                }
                myInstance.SetAmount(item.Amount);
            }
        }

        protected void ItemRemoved(string key, IReadOnlyItemInstance item)
        {
            // The entry is zeroed rather than removed, so enumeration still yields every type
            // given to the constructor.
            items.GetOrDefault(item.ItemType)?.SetAmount(0);
        }

        protected void CheckRegisterNeeded()
        {
            if (registered && _onItemAdded.Count == 0 && _onItemRemoved.Count == 0)
            {
                monitoredInventory.onItemAdded -= ItemAdded;
                monitoredInventory.onItemRemoved -= ItemRemoved;
                registered = false;
                return;
            }
            // For example, the first onItemRemoved handler hooks both inventory events and
            // triggers a refresh. Removing it again while no onItemAdded handler exists unhooks
            // them.
            if (!registered && (_onItemAdded.Count > 0 || _onItemRemoved.Count > 0))
            {
                monitoredInventory.onItemAdded += ItemAdded;
                monitoredInventory.onItemRemoved += ItemRemoved;
                registered = true;
                // Catches up on counts that changed while nothing was hooked.
                RefreshValues();
            }
        }

        protected void RefreshValues()
        {
            foreach (KeyValuePair<ItemType, ItemInstance> kvp in items)
            {
                // Sets every tracked type from the inventory total first, so a type with no
                // instance in Items still gets its count.
                kvp.Value.SetAmount(monitoredInventory.GetItemCount(kvp.Key));
            }
            // Instances already in the monitored inventory get the same update handler as added ones,
            // once however often it registers again.
            foreach (var item in monitoredInventory.Items)
            {
                ItemAdded(null, item);
            }
        }
    }
}
