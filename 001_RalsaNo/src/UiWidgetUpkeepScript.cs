/*
 * Panel listing a building's upkeep. It clears and rebuilds a list of production lines: one per
 * per-cycle cost, each with a send action into the input inventory, followed by one per assigned
 * cost. Register and Unregister are empty, so the list is rebuilt only by Initialize.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UiWidgetUpkeepScript : UiWidgetBase
    {
        [SerializeField]
        protected Transform upkeepList;

        protected MapObjectComponentUpkeep upkeep;

        public static UiWidgetUpkeepScript Create(
            MapObjectComponentUpkeep upkeep)
        {
            UiWidgetUpkeepScript newObj =
                Instantiate(
                    ResourceLoader<UiWidgetUpkeepScript>.GetResource(
                        "Prefabs/UiWidgets", "SelectedWidgetUpkeep", false));
            newObj.Initialize(upkeep);
            return newObj;
        }

        public void Initialize(MapObjectComponentUpkeep upkeep)
        {
            Unregister();

            this.upkeep = upkeep;
            // Old rows are removed first so that reinitializing does not stack duplicate lines.
            ExtensionUtils.DestroyChildren(upkeepList);

            foreach (var cost in upkeep.ProductionElement.CostValues.UnitsPerCycle.values)
            {
                var action = GetItemSendActions(cost.Key, upkeep.TrySendItem);
                // Costs are passed negated so they show as consumption; a cost of 2 units per
                // cycle appears as -2.
                ProductionLineScript.AddLine(upkeepList, cost.Key, -cost.Value,
                    upkeep.ProductionElement.CostValues.unitProgress, upkeep.InputInventory, action);
            }

            foreach (var item in upkeep.AssignedCosts)
            {
                ProductionLineScript.AddAssignedLine(upkeepList, item.ItemType, -item.Amount);
            }

            Register();
        }

        protected override void Register()
        {
        }

        protected override void Unregister()
        {
        }

        protected override int GetMaxSendAmount(ItemType itemType)
        {
            // Caps sends at the item's count in the upkeep's input inventory.
            return upkeep.InputInventory.GetItemCount(itemType);
        }
    }
}
