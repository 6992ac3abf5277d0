/*
 * Aggregates the city economy: required upkeep, production and assigned items gathered from
 * registered balance affectors. The affectors are the city map's upkeep and production systems,
 * added once a city map is set. Simulate rebuilds these totals when they are marked dirty, which
 * happens on the balance-dirty event, when a new city map is set, or once at least a second of
 * simulated time has passed. It does nothing while the city is in the air. The other methods read
 * the totals to give per-item balances and HUD counter text.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class EconomyBalanceSystem
    {
        public AccurateInventory RequiredCosts { get; protected set; }
        public AccurateInventory Produced { get; protected set; }
        public Inventory Assigned { get; protected set; }

        protected HashSet<IBalanceAffector> affectors;
        /// <summary>
        /// Starts true so the first Simulate call computes the totals.
        /// </summary>
        protected bool dirty = true;
        protected float timeSinceLastUpdate = 0;
        protected float updateTime = 1;

        public EconomyBalanceSystem(MapManager mapManager)
        {
            affectors = new HashSet<IBalanceAffector>();
            RequiredCosts = new AccurateInventory();
            Produced = new AccurateInventory();
            Assigned = new Inventory();

            if (mapManager.CityMap != null)
            {
                CityMapSet(mapManager.CityMap);
            }

            PubsubManager.Instance.cityMapSet += CityMapSet;
            PubsubManager.Instance.onBalanceDirty += Refresh;
        }

        public float GetBalance(ItemType item)
        {
            // A positive result is a surplus; 5 produced and 3.5 required gives 1.5, and an item
            // missing from both gives 0.
            return Produced.values.GetOrDefault(item, 0f) - RequiredCosts.values.GetOrDefault(item, 0f);
        }

        public void AddAffector(IBalanceAffector affector)
        {
            affectors.Add(affector);
        }

        public void RemoveAffector(IBalanceAffector affector)
        {
            affectors.Remove(affector);
        }

        public int GetAssigned(ItemType item)
        {
            return Assigned.GetItemCount(item);
        }

        public string GetItemText(ItemType item, int total, ItemCountSlabScript.CountSlabType countType)
        {
            int assigned = GetAssigned(item);
            float upkeep = RequiredCosts.values.GetOrDefault(item);
            float production = Produced.values.GetOrDefault(item);
            if (countType == ItemCountSlabScript.CountSlabType.Assigned)
            {
                // In assigned mode the counter shows only the unassigned remainder, total minus
                // assigned.
                return GameUtils.GetTextRedIfNotENough(total - assigned, 0);
            }

            string limit = "";
            if (item.IsGlobal)
            {
                int globalLimit = SystemsManager.Instance.globalStorageSystem.GetGlobalLimit(item);
                // A negative limit means the item has none, so nothing is appended.
                if (globalLimit >= 0)
                {
                    limit = $" / {globalLimit}";
                }
            }

            float balance = production - upkeep;
            // A zero balance shows no text; a positive balance gets a leading plus, while a
            // negative one carries its own minus sign.
            string productionText = balance == 0 ? "" : (balance > 0 ? "+" : "") + GameUtils.GetTextRedIfNotENough(balance, 0, "0.#");
            return $"{total}{limit} {productionText}";
        }

        public string GetItemHover(ItemType item, int total, ItemCountSlabScript.CountSlabType countType)
        {
            int assigned = GetAssigned(item);
            float upkeep = RequiredCosts.values.GetOrDefault(item);
            float production = Produced.values.GetOrDefault(item);
            string limit = "";
            if (item.IsGlobal)
            {
                int globalLimit = SystemsManager.Instance.globalStorageSystem.GetGlobalLimit(item);
                if (globalLimit >= 0)
                {
                    limit = $" / {globalLimit}";
                }
            }
            string text;
            if (countType == ItemCountSlabScript.CountSlabType.Assigned)
            {
                text = TextUtils.GetText("hud.resource-counter.assigned-hover", total, assigned, GameUtils.GetTextRedIfNotENough(total - assigned, 0));
            }
            else
            {
                text = TextUtils.GetText("hud.resource-counter.normal-hover", total, GameUtils.GetTextRedIfNotENough(production, upkeep, "0.#"), upkeep);
            }
            return item.GenerateHoverText(text);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // While the city is in the air the timer does not advance and no recalculation
            // happens.
            if (TakeoffManager.IsCityInAir)
            {
                return;
            }

            timeSinceLastUpdate += deltaTime;
            if (timeSinceLastUpdate >= updateTime)
            {
                dirty = true;
            }

            if (dirty)
            {
                // The timer restarts on every recalculation, including those forced by Refresh.
                timeSinceLastUpdate = 0;
                RecalcData();
            }
        }

        public void Refresh()
        {
            dirty = true;
        }

        protected void CityMapSet(MapInstance cityMap)
        {
            AddAffector(cityMap.UpkeepSystem);
            AddAffector(cityMap.ProductionSystem);
            dirty = true;
        }

        protected void RecalcData()
        {
            // With no affectors the old totals stay and dirty stays true, so the next tick tries
            // again.
            if (affectors.Count == 0)
            {
                return;
            }
            // New inventories replace the old ones instead of being cleared, so a reference
            // obtained earlier keeps the previous totals.
            RequiredCosts = new AccurateInventory();
            Produced = new AccurateInventory();
            Assigned = new Inventory();

            foreach (var affector in affectors)
            {
                RequiredCosts.Add(affector.GetRequiredCosts());
                Produced.Add(affector.GetProduced());
                Assigned.AddInventory(affector.GetAssigned());
            }
            dirty = false;
        }
    }
}
