/*
 * Runs a building's production from three inventories: input, output, and a demand inventory of
 * items still wanted. Items flow in through TryRecieveItem, which moves amounts from demand to
 * input. The ProductionElement built from the selected type pays costs through RemoveCosts, which
 * re-requests what it consumed, and adds results through AddProducedItems, capped by maxOutput.
 * SendFromInput and SendFromOutput take items back out. InitializeProduction must rerun whenever
 * CurrentProduction changes, because the demand targets and the output cap are derived from it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using static RalsaNo.GameUtils;

namespace RalsaNo
{
    public class MapObjectComponentProduction : MapObjectComponentWithWindow, IInputInventory, IOutputInventory, ITotalInventory, IItemReceivingElement, ISelectedWidget, IProductionOwner, IMapEntityComponent
    {
        public class ComponentConfigData : ComponentConfigDataBase, IHasEffectIcons
        {
            #region IHasEffectIcons

            public IEnumerable<IIconTextSlabData> EffectIcons { get; protected set; }

            #endregion

            public HashSet<ProductionType> productionTypes;
            public int inputStorageBatches;

            public ComponentConfigData(ConfigEntity config)
            {
                // When the production reference is not a child entity, it is read as one key,
                // giving a one-element set; otherwise the child is parsed as a set of keys.
                if (!config.HasConfigEntityChild(ConfigConstants.PropertyProductionReference))
                {
                    productionTypes = new HashSet<ProductionType>()
                    {
                        TypesManager.Instance.GetByKey<ProductionType>(config.GetValue<string>(ConfigConstants.PropertyProductionReference))
                    };
                }
                else
                {
                    var productionTypeKeys = ConfigUtils.ParseSet(config, ConfigConstants.PropertyProductionReference);
                    productionTypes = new HashSet<ProductionType>(productionTypeKeys.Select(x => TypesManager.Instance.GetByKey<ProductionType>(x)));
                }

                inputStorageBatches = config.GetValue<int>(ConfigConstants.PropertyStorage);
            }
        }

        protected ComponentConfigData configData;

        public IReadOnlyInventory OutputInventory => outputInventory;
        public int OutputPriority => -1;
        public bool IsStorage => false;

        public IDemandInventory InputDemand => demandInventory;
        public IReadOnlyInventory InputInventory => inputInventory;
        public int InputPriority => 1;

        /// <summary>
        /// Builds a new Inventory on every access and adds both output and input contents to it, so
        /// callers get a combined view rather than a stored field.
        /// </summary>
        public IReadOnlyInventory TotalInventory
        {
            get
            {
                Inventory inventory = new Inventory(new RalsaNo.State.InventoryState(), null);
                inventory.AddInventory(outputInventory);
                inventory.AddInventory(inputInventory);
                return inventory;
            }
        }

        public ProductionElement ProductionElement { get; protected set; }
        public HashSet<ProductionType> ProductionTypes => configData.productionTypes;
        public IEnumerable<ProductionType> AvailableProductionTypes => ProductionTypes.Where(x => x.IsUnlocked);
        public ProductionType CurrentProduction { get; protected set; }
        public bool IsProducing { get; set; }

        protected Inventory outputInventory;
        protected Inventory inputInventory;
        protected Inventory demandInventory;
        /// <summary>
        /// Items counted against the output cap. AddProducedItems raises it, SendFromOutput lowers
        /// it, and InitializeProduction resets it from the output inventory's count.
        /// </summary>
        protected int totalOutputUsed;
        /// <summary>
        /// Output cap: the storage value times the sum of rounded-up non-global produced amounts,
        /// or int.MaxValue when that sum is zero.
        /// </summary>
        protected int maxOutput;

        public float OrderValue => 1.0f;

        protected RalsaNo.State.MapObjectComponentProductionState State => (RalsaNo.State.MapObjectComponentProductionState)state;

        public MapObjectComponentProduction(RalsaNo.State.MapObjectComponentProductionState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);

            // A negative id means nothing is selected yet, so the first unlocked production type
            // is taken; First() throws if no type is unlocked.
            if (state.selectedTypeId < 0)
            {
                state.selectedTypeId = AvailableProductionTypes.First().Id;
            }

            CurrentProduction = TypesManager.GetByIdWithNull<ProductionType>(state.selectedTypeId);
            
            // Both inventories wrap the persisted state before InitializeProduction runs, because
            // demand and output usage are computed from their contents.
            outputInventory = new Inventory(this.State.outputInventory, null);
            inputInventory = new Inventory(this.State.inputInventory, null);
            IsProducing = false;
            
            InitializeProduction();
        }

        public void InputItemsArrived(ItemType item, int amount)
        {
            demandInventory.RemoveItem(item, amount);
            inputInventory.AddItem(item, amount);
        }

        public int SendFromInput(ItemType item, int amount)
        {
            // Only the amount actually removed is requested again, so asking for more than is held
            // re-requests just what left.
            int removedAmount = inputInventory.RemoveItem(item, amount);
            demandInventory.AddItem(item, removedAmount);
            return removedAmount;
        }

        public int SendFromOutput(ItemType item, int amount)
        {
            int removedAmount = outputInventory.RemoveItem(item, amount);
            // Shipping output frees room under maxOutput for later AddProducedItems calls.
            totalOutputUsed -= removedAmount;
            return removedAmount;
        }

        public virtual bool RemoveCosts(ItemType item, int amount)
        {
            // If input can't cover the cost, demand is left unchanged and false is returned; on
            // success the consumed amount is demanded again so input gets refilled.
            if (!GameUtils.RemoveCosts(inputInventory, item, amount, false))
            {
                return false;
            }

            demandInventory.AddItem(item, amount);
            return true;
        }

        public virtual bool RemoveCosts(IReadOnlyInventory costs)
        {
            if (!GameUtils.RemoveCosts(inputInventory, costs, false))
            {
                return false;
            }

            demandInventory.AddInventory(costs);
            return true;
        }

        public virtual int AddProducedItems(ItemType item, int amount)
        {
            // Example: with maxOutput 10, totalOutputUsed 8 and amount 5, the amount is clipped to
            // 2, and totalOutputUsed rises by whatever GiveItems actually added.
            if (totalOutputUsed >= maxOutput)
            {
                return 0;
            }

            amount = Mathf.Min(amount, maxOutput - totalOutputUsed);
            int addedAmount = GiveItems(outputInventory, item, amount);
            totalOutputUsed += addedAmount;
            return addedAmount;
        }

        public virtual bool DoesHaveResources()
        {
            // The base version always reports resources as present; subclasses can override it.
            return true;
        }
        
        public void SetSelectedProduction(ProductionType newType)
        {
            // Reselecting the current type returns early, so its progress and inventories are
            // kept.
            if (this.State.selectedTypeId == newType.Id)
            {
                return;
            }

            this.State.selectedTypeId = newType.Id;
            CurrentProduction = newType;
            // Switching types resets production progress and gives the contents of both
            // inventories to the player before clearing them. InitializeProduction then rebuilds
            // demand and the output cap for the new type.
            this.State.currentProductionState = new ProductionElement.State();
            
            GivePlayerItems(inputInventory, true, null);
            inputInventory.Clear();
            GivePlayerItems(outputInventory, true, null);
            outputInventory.Clear();

            InitializeProduction();
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetProductionScript.Create(this);
        }

        uint IMapEntityComponent.EntityId => base.EntityId;

        public int TryRecieveItem(ItemType item, int amount)
        {
            // Accepts only what is still demanded. For example, 7 offered with 4 demanded takes 4
            // and returns 4, leaving the sender 3.
            int availableAmount = Mathf.Min(amount, demandInventory.GetItemCount(item));
            InputItemsArrived(item, availableAmount);
            return availableAmount;
        }

        protected void InitializeProduction()
        {
            // When no production type resolves, there is no ProductionElement, and demand and the
            // output cap are not recalculated.
            if (CurrentProduction == null)
            {
                this.ProductionElement = null;
                return;
            }

            ProductionElement.ProductionStatNames productionStats = new ProductionElement.ProductionStatNames(
                "prod-speed", "prod-inputamount", "prod-outputamount");
            // The element gets the persisted progress state and this component as owner, plus
            // modifiers from both the production type and the map object's type.
            this.ProductionElement = new ProductionElement(this.State.currentProductionState, this, CurrentProduction.Costs, CurrentProduction.ProducedItems, productionStats,
                new ProductionModifierParams(this.MapObject,
                    CurrentProduction.ModifierSpecifiers.Concat(this.MapObject.Type.ModifierSpecifiers)));

            // Demand is rebuilt from scratch: the maximum input for each cost item, minus what
            // input already holds. For example, if GetMaxInputAmount gives 6 and input holds 2,
            // then 4 are demanded.
            demandInventory = new Inventory(new RalsaNo.State.InventoryState(true), null);
            foreach (var pair in CurrentProduction.Costs.values)
            {
                demandInventory.AddItem(pair.Key, GameUtils.GetMaxInputAmount(pair.Value));
            }

            demandInventory.RemoveInventory(inputInventory);

            // Output already present counts against the cap right away.
            totalOutputUsed = outputInventory.CountAllItems();
            // Global items are skipped and fractional amounts rounded up. For example, amounts 1.5
            // and 2 give 2 + 2 = 4, and a storage value of 3 makes maxOutput 12.
            int outputProdCount = CurrentProduction.ProducedItems.values
                .Where(x => !x.Key.IsGlobal)
                .Select(x => Mathf.CeilToInt(x.Value))
                .Sum();
            maxOutput = ComponentConfig.GetValue<int>(ConfigConstants.PropertyStorage) * outputProdCount;

            // With only global outputs the sum is zero, which would make the cap zero, so the cap
            // is lifted instead.
            if (outputProdCount == 0)
            {
                maxOutput = int.MaxValue;
            }
        }
    }
}
