/*
 * Completes when the player holds an amount of one item type, optionally counting shared storage,
 * or, with gain set, when that much has been added since the step began. Gain mode subscribes to
 * the inventories' count-change events in StepStarted and sums only positive changes into
 * gainedItems; StepEnded unsubscribes.
 */
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
public class MissionObjectiveHaveItems : MissionObjectiveBase
{
    protected IReadOnlyItemInstance items;
    protected Inventory needed;
    protected Inventory gainedItems;
    protected bool gain;
    protected bool includeStorage;

    public MissionObjectiveHaveItems(ConfigEntity objectiveConfig) : base(objectiveConfig)
    {
        // Only the first entry of the parsed "items" config is used.
        items =  GameUtils.ParseInventory(objectiveConfig.ParseDictionary<int>(ConfigConstants.PropertyItems)).First();
        gain = objectiveConfig.GetValueOrDefault("gain", false);
        includeStorage = objectiveConfig.GetValueOrDefault("include-storage", false);
        gainedItems = new Inventory();

        // needed holds that single item so the shared or player cost checks can compare against
        // it.
        needed = new Inventory();
        needed.AddItem(items.ItemType, items.Amount);
        
        SetTexts(items.ItemType.Name, items.Amount);
    }
    
    public override void StepStarted()
    {
        base.StepStarted();

        if (!gain)
        {
            return;
        }
        
        PlayerCharacter.Instance.Inventory.onItemCountChanged += ItemCountChanged;
        if (includeStorage)
        {
            GameUtils.SharedInventory.onItemCountChanged += ItemCountChanged;
        }
    }
    
    public override void StepEnded()
    {
        // Removing a handler that was never added is a no-op in C#, so this also runs safely when
        // gain is off.
        PlayerCharacter.Instance.Inventory.onItemCountChanged -= ItemCountChanged;
        if (includeStorage)
        {
            GameUtils.SharedInventory.onItemCountChanged -= ItemCountChanged;
        }
        
        base.StepEnded();
    }
    
    public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
    {
        if (gain)
        {
            return gainedItems.GetItemCount(items.ItemType) >= items.Amount;
        }
        
        return includeStorage ? GameUtils.HasSharedCosts(needed) : GameUtils.HasPlayerCosts(needed);
    }

    protected void ItemCountChanged(ItemType item, int changeAmount)
    {
        // Changes of +3, -2 and +4 leave 7 gained, since losses are ignored.
        if (changeAmount > 0)
        {
            gainedItems.AddItem(item, changeAmount);
        }
    }
}
}
