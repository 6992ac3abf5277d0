/*
 * Holds one cost entry: an item type whose key, icons and hover text pass straight through, and a
 * required amount. Its display text is not stored; GetDisplayText computes it on each call with
 * the function given at construction, passing the item itself. DoUpdate only raises onUpdated so
 * listeners can fetch the text again.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
public class CostsContainerItem : IIconTextSlabData
{
    protected ItemType itemType;
    protected int costAmount;
    protected IReadOnlyInventory have;
    protected Func<CostsContainerItem, string> textGetter;
    
    public string Key
    {
        get { return itemType.Key; }
    }

    public Sprite Icon
    {
        get { return itemType.Icon; }
    }

    public Sprite LevelIcon
    {
        get { return itemType.LevelIcon; }
    }
    
    public string Hover
    {
        get { return itemType.Hover; }
    }
    
    public ItemType ItemType => itemType;
    public int CostAmount => costAmount;

    public event Action onUpdated;
    
    public CostsContainerItem(
        ItemType itemType, 
        int costAmount, 
        Func<CostsContainerItem, string> textGetter)
    {
        this.itemType = itemType;
        this.costAmount = costAmount;
        this.textGetter = textGetter;
    }
    
    public string GetDisplayText()
    {
        return textGetter(this);
    }

    public void DoUpdate()
    {
        onUpdated?.Invoke();
    }
}
}
