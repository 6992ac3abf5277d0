/*
 * Extension methods that append widget descriptions to a list. Each description is a prefab name
 * plus init data. DisplayBuilderScript.Initialize later turns each entry into a widget by loading
 * that prefab and passing it the init data.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public static class DisplayBuilderGameExtensions
    {
        /// <summary>
        /// Nothing is added when costs is empty, unless addIfEmpty is set. The init data is raw
        /// costs plus the inventory the player has, and DisplayBuilderWidgetItemList turns it into
        /// a CostsContainer.
        /// </summary>
        public static void AddCostsAndCreateCostsContainer(this List<DisplayBuilderWidgetData> hoverData, Inventory costs, IReadOnlyInventory haveInventory, bool addIfEmpty = false)
        {
            if (addIfEmpty || !costs.IsEmpty)
                hoverData.Add(new DisplayBuilderWidgetData
                {
                    widgetPrefabName = "HoverWidgetItemListPrefab",
                    initData = new DisplayBuilderWidgetItemList.CreateContainerInitData()
                    {
                        costs = costs,
                        have = haveInventory
                    }
                });
        }

        /// <summary>
        /// Passes a CostsContainer that is already built straight through as init data.
        /// </summary>
        public static void AddCosts(this List<DisplayBuilderWidgetData> hoverData, CostsContainer costsContainer, bool addIfEmpty = false)
        {
            if (addIfEmpty || costsContainer.Count > 0)
                hoverData.Add(new DisplayBuilderWidgetData
                {
                    widgetPrefabName = "HoverWidgetItemListPrefab",
                    initData = costsContainer
                });

        }
        /// <summary>
        /// Always adds the entry, even for an empty inventory. The prefab name must match the
        /// resource name exactly for loading to succeed.
        /// </summary>
        public static void AddItemList(this List<DisplayBuilderWidgetData> hoverData, Inventory costs)
        {
            hoverData.Add(new DisplayBuilderWidgetData
            {
                widgetPrefabName = "HoverWidgeLargetItemListPrefab",
                initData = costs
            });
        }

        /// <summary>
        /// Input becomes costValues and output becomes productionValues. The widget hides whichever
        /// side is empty.
        /// </summary>
        public static void AddProductionArea(this List<DisplayBuilderWidgetData> hoverData, AccurateInventory input, AccurateInventory output)
        {
            hoverData.Add(new DisplayBuilderWidgetData
            {
                widgetPrefabName = "DisplayBuilderWidgetProductionArea",
                initData = new DisplayBuilderWidgetProductionArea.InitData
                {
                    productionValues = output,
                    costValues = input
                }
            });
        }
        /// <summary>
        /// With isNegative set, every value is shown with its sign flipped.
        /// </summary>
        public static void AddSingleProductionArea(this List<DisplayBuilderWidgetData> hoverData, AccurateInventory inv, bool isNegative)
        {
            hoverData.Add(new DisplayBuilderWidgetData
            {
                widgetPrefabName = "DisplayBuilderProductionLinesPrefab",
                initData = new DisplayBuilderWidgetProductionLines.InitData
                {
                    productionValues = inv,
                    isNegative = isNegative
                }
            });
        }
    }
}
