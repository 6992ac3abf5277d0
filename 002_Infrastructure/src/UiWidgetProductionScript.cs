using System.Collections.Generic;
using System.Linq;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Selected-object widget of a production building: the unlocked recipes to choose from (the
    /// current one disabled), and a line per consumed and per produced item with its amount per
    /// cycle, unit progress and stock. Clicking a produced line takes items out to the player.
    /// </summary>
    public class UiWidgetProductionScript : UiWidgetBase
    {
        [SerializeField]
        protected TextButtonAutoListScript recipesList = default;
        [SerializeField]
        protected Transform inputLines = default;
        [SerializeField]
        protected Transform outputLines = default;

        protected MapObjectComponentProduction production;

        public static UiWidgetBase Create(MapObjectComponentProduction production)
        {
            UiWidgetProductionScript newObj =
                Instantiate(
                    ResourceLoader<UiWidgetProductionScript>.GetResource(
                        "Prefabs/UiWidgets", "SelectedWidgetProduction", false));
            newObj.Initialize(production);
            return newObj;
        }

        public void Initialize(MapObjectComponentProduction production)
        {
            Unregister();

            this.production = production;
            recipesList.Initialize(production.AvailableProductionTypes.Cast<ITextSlabContent>().ToList());
            recipesList.getActions = x => new UnityActions { onClick = () => SelectProduction((ProductionType)x) };
            recipesList.shouldEnable = x => x != production.CurrentProduction;
            recipesList.ResetDisplay();
            RefreshLines();

            Register();
        }

        /// <summary>
        /// Switching refunds the building's stock to the player (MapObjectComponentProduction) and
        /// gives a new production element, so the lines are rebuilt.
        /// </summary>
        protected void SelectProduction(ProductionType type)
        {
            production.Map.ProductionSystem.SetNewProduction(production, type);
            recipesList.ResetDisplay();
            RefreshLines();
        }

        protected void RefreshLines()
        {
            inputLines.DestroyChildren();
            outputLines.DestroyChildren();
            var element = production.ProductionElement;
            if (element == null)
            {
                return;
            }
            foreach (KeyValuePair<ItemType, float> cost in element.CostValues.UnitsPerCycle.values)
            {
                ProductionLineScript.AddLine(inputLines, cost.Key, -cost.Value,
                    element.CostValues.unitProgress, production.InputInventory, null);
            }
            foreach (KeyValuePair<ItemType, float> produced in element.ProducedValues.UnitsPerCycle.values)
            {
                ProductionLineScript.AddLine(outputLines, produced.Key, produced.Value,
                    element.ProducedValues.unitProgress, production.OutputInventory,
                    GetItemSendActions(produced.Key, production.SendFromOutput));
            }
        }

        protected override int GetMaxSendAmount(ItemType itemType)
        {
            return production.OutputInventory.GetItemCount(itemType);
        }
    }
}
