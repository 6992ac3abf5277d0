/*
 * Shows a list of item costs as icon-and-text slabs, each comparing a required amount against what
 * an inventory holds plus an optional extra amount. Initialize builds one CostsContainerItem per
 * cost and gives each the ActiveTextGetter method rather than the current function, so a text
 * function chosen later through OverrideTextGetter also applies to items already built. While the
 * component is enabled, Unity's per-frame Update asks every item to raise its update event,
 * letting views read the text again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
public class CostsContainer : MonoBehaviour, IContainer<IIconTextSlabData>
{
    protected List<CostsContainerItem> items;
    protected IReadOnlyInventory have;
    protected Func<CostsContainerItem, string> activeTextGetter;
    protected Func<ItemType, int> extraHave;
    
    public int Count
    {
        get { return items.Count; }
    }

    public event System.Action<string, IIconTextSlabData> onItemAdded;
    public event System.Action<string, IIconTextSlabData> onItemRemoved;
    
    /// <summary>
    /// Initialize must run before the first Update, since the items list is only created there.
    /// </summary>
    protected void Update()
    {
        foreach (var item in items)
        {
            item.DoUpdate();
        }
    }

    public void Initialize(IContainer<IReadOnlyItemInstance> costs, IReadOnlyInventory have)
    {
        this.have = have;
        // CostsTextGetter is the default text; ProducedTextGetter or any other function can
        // replace it through OverrideTextGetter.
        activeTextGetter = CostsTextGetter;
        items = new List<CostsContainerItem>();
        foreach (var cost in costs)
        {
            var item = new CostsContainerItem(cost.ItemType, cost.Amount, ActiveTextGetter);
            items.Add(item);
        }
    }

    public IEnumerator<IIconTextSlabData> GetEnumerator()
    {
        return items.Cast<IIconTextSlabData>().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void OverrideTextGetter(Func<CostsContainerItem, string> textGetter)
    {
        activeTextGetter = textGetter;
    }

    public void SetExtraHave(Func<ItemType, int> extraHave)
    {
        this.extraHave = extraHave;
    }

    /// <summary>
    /// Without a function set through SetExtraHave the extra amount is 0.
    /// </summary>
    public int GetExtraHave(ItemType item)
    {
        return extraHave?.Invoke(item) ?? 0;
    }

    public string ActiveTextGetter(CostsContainerItem item)
    {
        return activeTextGetter(item);
    }

    public string CostsTextGetter(CostsContainerItem item)
    {
        // The extra amount is added to the inventory count before the coloured have/need text is
        // built.
        var containerHave = GameUtils.GetItemAmount(item.ItemType, have) + GetExtraHave(item.ItemType);
        return GameUtils.GetHaveNeedTextWithColor(containerHave, item.CostAmount);
    }
    
    public string ProducedTextGetter(CostsContainerItem item)
    {
        var containerHave = GameUtils.GetItemAmount(item.ItemType, have) + GetExtraHave(item.ItemType);
        // For a cost of 5 with 12 held, the text reads "5 (12)".
        return $"{item.CostAmount} ({containerHave})";
    }
}
}
