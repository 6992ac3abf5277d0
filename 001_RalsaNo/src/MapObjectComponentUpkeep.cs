/*
 * Models a map object's upkeep. Config gives fractional per-item upkeep costs plus fixed assigned
 * costs, which must be global items. The upkeep costs feed a ProductionElement. A demand
 * inventory, rebuilt at construction rather than saved, holds how many more of each upkeep item
 * the input inventory may take. Items moved into the input inventory are taken off the demand, and
 * items spent or sent away are added back, so each move is mirrored between the two.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectComponentUpkeep : MapObjectComponentWithWindow, IInputInventory, IProductionOwner
    {
        public class ComponentConfigData : ComponentConfigDataBase
        {
            public AccurateInventory upkeepCosts;
            public Inventory assignedCosts;

            public ComponentConfigData(ConfigEntity config)
            {
                upkeepCosts = AccurateInventory.FromDict(ConfigUtils.ParseDictionary<float>(config, ConfigConstants.PropertyCosts));
                assignedCosts = GameUtils.ParseInventory(ConfigUtils.ParseDictionary<int>(config, ConfigConstants.PropertyAssigned));
            }

            /// <summary>
            /// Merges the assigned costs into a copy of the upkeep costs, so the config data itself
            /// is not changed; nothing is added when both are empty.
            /// </summary>
            public override void AddDisplayBuilderData(List<DisplayBuilderWidgetData> displayData)
            {
                var fullCosts = upkeepCosts.MakeCopy();
                foreach (var assigned in assignedCosts)
                {
                    fullCosts.Add(assigned.ItemType, assigned.Amount);
                }

                if (fullCosts != null && fullCosts.values.Count > 0)
                {
                    displayData.AddSubtitle(TextConstants.Upkeep, false);
                    displayData.AddProductionArea(fullCosts, null);
                }
            }
        }

        protected ComponentConfigData configData;

        protected Inventory inputInventory;
        protected Inventory demandInventory;

        public IDemandInventory InputDemand => demandInventory;
        public IReadOnlyInventory InputInventory => inputInventory;
        public int InputPriority => 2;
        public IReadOnlyInventory TotalInventory => inputInventory;
        public Inventory AssignedCosts => configData.assignedCosts;

        public ProductionElement ProductionElement { get; protected set; }

        public bool IsPlayerDeactivated => State.isPlayerDeactivated;
        public bool CanPlayerDeactivate => true;

        public float OrderValue => 999f;

        protected State.MapObjectComponentUpkeepState State => (State.MapObjectComponentUpkeepState)state;

        public MapObjectComponentUpkeep(State.MapObjectComponentUpkeepState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
            AssignedCosts.VerifyOnlyGlobals();
            inputInventory = new Inventory(state.inputInventory);

            var productionStatNames = new ProductionElement.ProductionStatNames(null, "upkeep-inputamount", null);
            ProductionElement = new ProductionElement(State.currentProductionState, this, configData.upkeepCosts, new AccurateInventory(), productionStatNames, new ProductionModifierParams(obj, obj.Type.ModifierSpecifiers));

            // The demand starts at GetMaxInputAmount for each upkeep item, then subtracts what the
            // saved input already holds.
            demandInventory = new Inventory(new State.InventoryState(true));
            foreach (var upkeep in configData.upkeepCosts.values)
            {
                demandInventory.AddItem(upkeep.Key, GameUtils.GetMaxInputAmount(upkeep.Value));
            }
            demandInventory.RemoveInventory(inputInventory);
        }

        public void InputItemsArrived(ItemType item, int amount)
        {
            demandInventory.RemoveItem(item, amount);
            inputInventory.AddItem(item, amount);
        }

        /// <summary>
        /// If the input cannot cover the cost, nothing changes and false is returned. On success
        /// the spent amount is added back to demand so it gets refilled.
        /// </summary>
        public virtual bool RemoveCosts(ItemType item, int amount)
        {
            if (!GameUtils.RemoveCosts(inputInventory, item, amount))
                return false;

            demandInventory.AddItem(item, amount);
            return true;
        }

        public virtual bool RemoveCosts(IReadOnlyInventory costs)
        {
            if (!GameUtils.RemoveCosts(inputInventory, costs))
                return false;

            demandInventory.AddInventory(costs);
            return true;
        }

        /// <summary>
        /// Disabling also raises the global WasPlayerDisabled flag; re-enabling leaves that flag as
        /// it is.
        /// </summary>
        public void SetPlayerDisabled(bool val)
        {
            State.isPlayerDeactivated = val;

            if (val)
                SystemsManager.Instance.WasPlayerDisabled = true;
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetUpkeepScript.Create(this);
        }

        /// <summary>
        /// Accepts at most what is still demanded: with 3 demanded and 5 offered, 3 are taken and 3
        /// is returned.
        /// </summary>
        public int TryRecieveItem(ItemType item, int amount)
        {
            var amountToAccept = Mathf.Min(amount, demandInventory.GetItemCount(item));
            InputItemsArrived(item, amountToAccept);
            return amountToAccept;
        }

        /// <summary>
        /// Only the amount actually removed goes back to demand.
        /// </summary>
        public int TrySendItem(ItemType item, int amount)
        {
            var amountToRemove = inputInventory.RemoveItem(item, amount);
            demandInventory.AddItem(item, amountToRemove);
            return amountToRemove;
        }
    }
}
