/*
 * Keeps item amounts per item type, each entry backed by a record in the given InventoryState
 * keyed by type id, so the state and the cached ItemInstance dictionary change together.
 * Construction caches every record already in the state. Most changes go through AddItem and
 * RemoveItem, which SetItemCount, AddInventory, RemoveInventory, Clear and VerifyOnlyGlobals all
 * call, and each such change raises onItemCountChanged with the signed change rather than the new
 * total. Multiply instead sets amounts directly, and EmptyInventoryClass overrides both paths to
 * log and change nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
public class Inventory : ContainerBase<IReadOnlyItemInstance>, IReadOnlyInventory
{
    /// <summary>
    /// Shared instance whose add and remove calls only log, so it stays without items.
    /// </summary>
    public static readonly Inventory EmptyInventory = new EmptyInventoryClass();
    
    protected InventoryState state;
    protected Dictionary<ItemType, ItemInstance> items;
    protected TypesManager typesManager;
    
    /// <summary>
    /// Handed to every ItemInstance this inventory creates; null when not given.
    /// </summary>
    protected Func<ItemInstance, string> textGetter;

    public IEnumerable<IReadOnlyItemInstance> Items
    {
        get { return items.Values.Cast<IReadOnlyItemInstance>(); }
    }

    public bool IsEmpty => items.Count == 0;
    public int TypesCount => items.Count;
    
    public event Action<ItemType, int> onItemCountChanged;

    public Inventory()
        : this(new InventoryState(), null) { }

    public Inventory(InventoryState state, Func<ItemInstance, string> textGetter = null)
    {
        this.state = state;
        items = new Dictionary<ItemType, ItemInstance>();
        this.textGetter = textGetter;
        
        foreach (var itemState in state.items.Values)
        {
            CacheItem(itemState);
        }
    }

    public virtual void SetItemCount(ItemType itemType, int amount)
    {
        // Holding 3 and asking for 5 gives delta 2 and AddItem(2); asking for 0 gives -3 and
        // RemoveItem(3); an equal amount does nothing.
        var delta = amount - GetItemCount(itemType);

        if (delta > 0)
        {
            AddItem(itemType, delta);
        }

        if (delta < 0)
        {
            RemoveItem(itemType, -delta);
        }
    }

    public virtual ItemInstance AddItem(ItemType itemType, int amount)
    {
        // Zero or negative amounts add nothing and return null; decreases must go through
        // RemoveItem.
        if (amount <= 0)
        {
            return null;
        }
        
        // When the state ignores globals, global item types are refused and null is returned.
        if (state.ignoreGlobals && itemType.IsGlobal)
        {
            return null;
        }
        
        // A type not yet held gets a new state record and cache entry and is passed to CallAdd; a
        // held type only has its amount raised, without CallAdd.
        if (!items.ContainsKey(itemType))
        {
            var itemState = new ItemInstanceState(itemType.Id, amount);
            state.items[itemState.typeId] = itemState;
            var result = CacheItem(itemState);
            delegateHandler.CallAdd(itemType.Key, result);
            
            onItemCountChanged?.Invoke(itemType, amount);
            
            return result;
        }

        items[itemType].Add(amount);
        
        onItemCountChanged?.Invoke(itemType, amount);
        
        return items[itemType];
    }

    /// <summary>
    /// Remove from inventory
    /// </summary>
    /// <returns>
    /// Actual removed amount. 
    /// If inventory had less than given amount, will return the inventory amount.
    /// </returns>
    public virtual int RemoveItem(ItemType itemType, int amount)
    {
        if (!items.ContainsKey(itemType))
        {
            return 0;
        }

        // The amount held before removal, reported as the change when the whole entry goes.
        var removingAmount = items[itemType].Amount;
        
        var item = items[itemType];
        // leftAmount is the balance after subtracting; at zero or below the entry leaves both
        // cache and state, and the event reports the full held amount, so holding 100 and removing
        // 120 reports -100.
        int leftAmount = item.Add(-amount);
        
        if (leftAmount <= 0)
        {
            RemoveItemInstance(itemType);
            delegateHandler.CallRemove(itemType.Key, item);
            onItemCountChanged?.Invoke(itemType, -removingAmount);
            
            //This will return the removed amount if inventory had 100 and -120 were requested
            return (amount + leftAmount);
        }

        onItemCountChanged?.Invoke(itemType, -amount);
        
        //This will return the requested amount if inventory had a lot more than -120 (requested amount)
        return amount;
    }

    /// <summary>
    /// True only if every item in needed is held in at least its amount; an empty needed inventory
    /// gives true.
    /// </summary>
    public bool HasInventory(IReadOnlyInventory needed)
    {
        foreach (var need in needed.Items)
        {
            if (GetItemCount(need.ItemType) < need.Amount)
            {
                return false;
            }
        }

        return true;
    }

    public ItemInstance GetItem(ItemType itemType)
    {
        if (!items.ContainsKey(itemType))
        {
            return null;
        }

        return items[itemType];
    }

    public void AddInventory(IReadOnlyInventory other)
    {
        foreach (var item in other.Items)
        {
            AddItem(item.ItemType, item.Amount);
        }
    }

    public void RemoveInventory(IReadOnlyInventory other)
    {
        foreach (var item in other.Items)
        {
            RemoveItem(item.ItemType, item.Amount);
        }
    }

    public int GetItemCount(string itemKey)
    {
        // Resolves the key through TypesManager.Instance, then counts as for a type.
        return GetItemCount(TypesManager.Instance.GetByKey<ItemType>(itemKey));
    }

    public int GetItemCount(ItemType itemType)
    {
        // A type not held counts as 0.
        var item = GetItem(itemType);
        if (item != null)
        {
            return item.Amount;
        }

        return 0;
    }
    
    public Inventory MakeCopy()
    {
        // The copy has its own fresh state and no text getter, so changing it never touches this
        // inventory's state.
        Inventory copy = new Inventory(new InventoryState());
        
        //Dont use the item service to not call any item changed events
        foreach (var item in Items)
        {
            copy.AddItem(item.ItemType, item.Amount);
        }
        
        return copy;
    }

    public override string ToString()
    {
        var result = new MyStringBuilder();
        foreach (var item in items.Values)
        {
            result.AddTextNextLine(item.ToString());
        }

        return result.ToString();
    }

    public void Clear()
    {
        // Iterates over a snapshot because RemoveItem removes dictionary entries, which would
        // break an enumeration of the dictionary itself.
        foreach (var item in new List<IReadOnlyItemInstance>(Items))
        {
            RemoveItem(item.ItemType, item.Amount);
        }
    }

    /// <summary>
    /// Logs each non-global type held and removes all of it; removal runs in a second loop so the
    /// dictionary is not changed while its keys are enumerated.
    /// </summary>
    public void VerifyOnlyGlobals()
    {
        var toRemove = new List<ItemType>();
        foreach (var item in items.Keys)
        {
            if (!item.IsGlobal)
            {
                Debug.LogException(new LoggedException("Item {0} is not a global", item.Key));
                toRemove.Add(item);
            }
        }

        foreach (var item in toRemove)
        {
            RemoveItem(item, GetItemCount(item));
        }
    }

    public int CountAllItems()
    {
        return items.Values.Select(x => x.Amount).Sum();
    }

    /// <summary>
    /// Scales every amount, rounding with Mathf.RoundToInt unless another function is given: 3
    /// items at scalar 0.1 give 0.3, rounded to 0, so that type is removed, while 3 at 2.0 becomes
    /// 6 through SetAmount, which this class does not report through onItemCountChanged.
    /// </summary>
    public void Multiply(float scalar, Func<float, int> rounding = null)
    {
        rounding ??= Mathf.RoundToInt;

        // ToArray copies the values first because removals change the dictionary.
        foreach (var item in items.Values.ToArray())
        {
            var mult = rounding(item.Amount * scalar);
            if (mult <= 0)
            {
                RemoveItem(item.ItemType, item.Amount);
            }
            else
            {
                item.SetAmount(mult);
            }
        }
    }

    /// <summary>
    /// Wraps a state record in an ItemInstance and stores it under its type, replacing any entry
    /// for that type.
    /// </summary>
    private ItemInstance CacheItem(ItemInstanceState itemState)
    {
        var item = new ItemInstance(itemState, textGetter);
        items[item.ItemType] = item;
        return item;
    }

    /// <summary>
    /// Drops the entry from both the state and the cache so the two stay in step.
    /// </summary>
    private void RemoveItemInstance(ItemType itemType)
    {
        state.items.Remove(itemType.Id);
        items.Remove(itemType);
    }

    public override IEnumerator<IReadOnlyItemInstance> GetEnumerator()
    {
        return items.Values.Cast<IReadOnlyItemInstance>().GetEnumerator();
    }
}

/// <summary>
/// Every add or remove on this type logs an exception and leaves it empty; SetItemCount,
/// AddInventory and Clear reach these overrides too.
/// </summary>
public class EmptyInventoryClass : Inventory
{
    public EmptyInventoryClass() : base(new InventoryState(), null)
    { }
    
    public override ItemInstance AddItem(ItemType itemType, int amount)
    {
        Debug.LogException(new LoggedException($"Attempting to modify a readonly inventory"));
        return null;
    }

    public override int RemoveItem(ItemType itemType, int amount)
    {
        Debug.LogException(new LoggedException($"Attempting to modify a readonly inventory"));
        return 0;
    }
}
}
