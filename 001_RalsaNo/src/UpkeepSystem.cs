/*
 * Charges each building and unit with an upkeep component every simulation tick, and disables the
 * ones whose costs cannot be met. Simulate hands a copy of the global inventory to the components
 * one by one, so earlier components claim assigned costs first. The ones that come up short get a
 * disable entry, a warning per missing item and a place in unmetUpkeeps. The player's manual
 * deactivation is kept in a separate disable holder with its own warning. UpdateBalance reports
 * the total costs at most once per Simulate call.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class UpkeepSystem : BalanceAffector
    {
        protected DisabledObjectsSystem disableSystem;
        protected Inventory assignedInventory;
        /// <summary>
        /// Set by UpdateBalance and cleared at the end of Simulate, so the balance is rebuilt at
        /// most once per tick.
        /// </summary>
        protected bool updatedBalance;
        protected HashSet<MapObjectComponentUpkeep> allUpkeeps = new HashSet<MapObjectComponentUpkeep>();
        /// <summary>
        /// These are the components that are currently disabled for unmet upkeep. The debug bypass
        /// uses this set to clear exactly those.
        /// </summary>
        protected HashSet<MapObjectComponentUpkeep> unmetUpkeeps = new HashSet<MapObjectComponentUpkeep>();
        /// <summary>
        /// Holds the disables caused by unmet upkeep, kept apart from the manual disables below so
        /// that each can be lifted on its own.
        /// </summary>
        protected DisablingComponentHolder disabledComponents = new DisablingComponentHolder();
        protected DisablingComponentHolder manualDisabledComponents = new DisablingComponentHolder();

        protected WarningComponentHolder<ItemType> warningComponents =
            new WarningComponentHolder<ItemType>();

        protected WarningComponentHolder<MapObjectComponentUpkeep> manualDisableWarnings =
            new WarningComponentHolder<MapObjectComponentUpkeep>();

        /// <summary>
        /// Both map objects and units are registered, so all components go into the one set.
        /// </summary>
        public UpkeepSystem(MapInstance map) : base()
        {
            disableSystem = map.DisableSystem;
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentUpkeep>(
                AddUpkeepComponent,
                RemoveUpkeepComponent);
            map.UnitsManager.RegisterComponentHandler<MapObjectComponentUpkeep>(
                AddUpkeepComponent,
                RemoveUpkeepComponent);
        }

        public void AddUpkeepComponent(MapObjectComponentUpkeep component)
        {
            allUpkeeps.Add(component);
        }

        /// <summary>
        /// When the object is disabled at removal, this system's upkeep disable entry for it is
        /// dropped as well.
        /// </summary>
        public void RemoveUpkeepComponent(MapObjectComponentUpkeep component)
        {
            if (!disableSystem.IsObjectEnabled(component.MapObject))
            {
                disabledComponents.RemoveDisabled(component.MapObject);
            }

            allUpkeeps.Remove(component);
        }

        public void Simulate(float deltaTime, float unscaeldTime)
        {
            // No upkeep is charged while the city is airborne, and states stay as they were.
            if (TakeoffManager.IsCityInAir)
            {
                return;
            }

            if (DebugSettings.Instance.ignoreUpkeep)
            {
                // The debug bypass charges nothing. It lifts the upkeep disables that are in place
                // and still keeps the manual state in sync.
                foreach (var comp in allUpkeeps)
                {
                    if (unmetUpkeeps.Contains(comp))
                    {
                        SetUpkeepState(comp, true, null);
                    }

                    SetPlayerActiveState(comp, !comp.IsPlayerDeactivated);
                }

                return;
            }

            // Each tick starts from a fresh copy, so assigned costs are only reserved in the copy
            // and are never taken out of real storage here. If the copy holds 3 workers and two
            // buildings each need 2, the first in iteration order gets 2 and the second is short
            // by 1.
            assignedInventory = SystemsManager.Instance.GlobalStorageSystem.GlobalInventory.MakeCopy();
            foreach (var comp in allUpkeeps)
            {
                PerformUpkeep(comp, assignedInventory, deltaTime, unscaeldTime);
            }

            // Clearing the flag lets the next UpdateBalance call recompute the balance from this
            // tick's state.
            updatedBalance = false;
        }

        public bool IsManuallyDisabled(MapObject obj)
        {
            return manualDisabledComponents.ContainsKey(obj);
        }

        protected override void UpdateBalance()
        {
            if (updatedBalance)
            {
                return;
            }

            updatedBalance = true;
            ClearBalance();
            if (DebugSettings.Instance.ignoreUpkeep)
            {
                return;
            }

            foreach (var comp in allUpkeeps)
            {
                // Buildings the player has deactivated count toward neither the costs nor the
                // assigned balance.
                if (comp.IsPlayerDeactivated)
                {
                    continue;
                }

                balanceCosts.Add(comp.ProductionElement.CostValues.UnitsPerCycle);
                balanceAssigned.AddInventory(comp.AssignedCosts);
            }
        }

        protected bool PerformUpkeep(
            MapObjectComponentUpkeep upkeep,
            Inventory assignedInventory,
            float deltaTime,
            float unscaledTime)
        {
            MapObject mapObj = upkeep.MapObject;
            // The manual state is synced before anything else, so deactivating a building shows
            // its warning even when the rest of the method returns early.
            SetPlayerActiveState(upkeep, !upkeep.IsPlayerDeactivated);
            // The lookup finds the disable entry this system added. If anything else also disables
            // the object, the upkeep drops its own entry and charges nothing, which keeps the
            // object from getting duplicate warnings while it is off anyway.
            if (!disableSystem.IsObjectEnabled(mapObj))
            {
                MapObjectComponentDisabled upkeepDisabler = disabledComponents.GetDisablingComponent(mapObj);
                if (disableSystem.GetDisablingComponents(mapObj).Where((x) => x != upkeepDisabler).Count() > 0)
                {
                    SetUpkeepState(upkeep, true, null);
                    return false;
                }
            }

            if (!DebugSettings.Instance.ignoreAssignments)
            {
                if (!assignedInventory.HasInventory(upkeep.AssignedCosts))
                {
                    // The shortfall is what is assigned minus what is still available. An
                    // assignment of 2 workers against 1 left gives a missing inventory of 1
                    // worker.
                    Inventory missing = upkeep.AssignedCosts.MakeCopy();
                    missing.RemoveInventory(assignedInventory);
                    SetUpkeepState(upkeep, false, missing);
                    if (missing.GetItemCount("worker") > 0)
                    {
                        // A worker shortage also queues the "missing-workers" mission.
                        SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission("missing-workers");
                    }

                    return false;
                }

                // If we can fulfill its requirements, remove them from storage and continue.
                assignedInventory.RemoveInventory(upkeep.AssignedCosts);
            }

            var prodElem = upkeep.ProductionElement;
            if (!prodElem.NeedConsume.IsEmpty)
            {
                // The loop runs over a snapshot, so CostsConsumed can change NeedConsume during
                // it. Each cost is only marked consumed when the component could remove that
                // amount.
                foreach (var c in prodElem.NeedConsume.ToArray())
                {
                    if (upkeep.RemoveCosts(c.ItemType, c.Amount))
                    {
                        prodElem.CostsConsumed(c.ItemType, c.Amount);
                    }
                }
            }

            // Anything still needed after the payment attempt counts as missing, and the
            // production does not run this tick.
            if (!prodElem.NeedConsume.IsEmpty)
            {
                SetUpkeepState(upkeep, false, prodElem.NeedConsume);
                return false;
            }

            // The production element only advances on ticks in which every cost was paid.
            SetUpkeepState(upkeep, true, null);
            prodElem.Simulate(deltaTime, unscaledTime);
            return true;
        }

        protected void SetUpkeepState(MapObjectComponentUpkeep upkeep, bool status, Inventory missingCosts)
        {
            // Success clears this system's disable entry, every upkeep warning and the unmet mark
            // together.
            if (status)
            {
                disabledComponents.RemoveDisabled(upkeep.MapObject);
                warningComponents.RemoveAllWarnings(upkeep.MapObject);
                unmetUpkeeps.Remove(upkeep);
                return;
            }

            disabledComponents.AddDisabled(upkeep.MapObject);
            // A warning is added for each missing item, using the shared resource message.
            GameUtils.AddMissingItemsWarnings(
                missingCosts,
                warningComponents,
                upkeep.MapObject,
                "Insufficient Resources\n\nYou do not have enough resources to upkeep this building.");
            if (!unmetUpkeeps.Contains(upkeep))
            {
                unmetUpkeeps.Add(upkeep);
            }
        }

        /// <summary>
        /// True makes the building active and removes the manual disable and its warning. False
        /// adds them once, and repeat calls do nothing.
        /// </summary>
        protected void SetPlayerActiveState(MapObjectComponentUpkeep comp, bool isActive)
        {
            MapObject mapObj = comp.MapObject;
            if (isActive)
            {
                if (manualDisabledComponents.ContainsKey(mapObj))
                {
                    manualDisabledComponents.RemoveDisabled(mapObj);
                    manualDisableWarnings.RemoveWarning(mapObj, comp);
                }
            }
            else if (!manualDisabledComponents.ContainsKey(mapObj))
            {
                manualDisabledComponents.AddDisabled(mapObj);
                // This guard keeps a second warning from being created if one is still attached
                // for this component.
                if (manualDisableWarnings.GetWarningComponent(mapObj, comp) == null)
                {
                    manualDisableWarnings.AddWarning(mapObj, comp,
                        new MapObjectWarningData(
                            "disabled",
                            "warningicon_warning",
                           () => "Building Disabled\n\nThis building has been manually disabled and is not functioning."));
                }
            }
        }
    }
}
