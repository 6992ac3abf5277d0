/*
 * Hover widget showing inputs, an arrow and outputs. Each side is drawn by a
 * DisplayBuilderWidgetProductionLines child: costs are shown as negative values, production as
 * positive ones. A side with no values is hidden together with the arrow, so the arrow shows only
 * when both sides have entries.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class DisplayBuilderWidgetProductionArea : DisplayBuilderWidgetBase
    {
        public class InitData
        {
            public AccurateInventory productionValues;
            public AccurateInventory costValues;
        }

        [SerializeField] protected DisplayBuilderWidgetProductionLines production;
        [SerializeField] protected DisplayBuilderWidgetProductionLines costs;
        [SerializeField] protected GameObject inputArea;
        [SerializeField] protected GameObject outputArea;
        
        [SerializeField] protected Image arrowIcon;
        
        public override void Initialize(object initData)
        {
            // Null init data returns silently and leaves all areas as they are in the prefab.
            if (initData == null)
                return;

            InitData realInitData = initData as InitData;
            
            if (realInitData == null)
            {
                Utils.LogException($"initData for DisplayBuilderWidgetProductionLines not a DisplayBuilderWidgetProductionLines.InitData but a {initData.GetType()}");
                return;
            }

            // A null or empty cost inventory hides the input area and the arrow.
            if (realInitData.costValues != null && realInitData.costValues.values.Count > 0)
            {
                costs.Initialize(new DisplayBuilderWidgetProductionLines.InitData
                {
                    productionValues = realInitData.costValues,
                    isNegative = true
                });
            }
            else
            {
                inputArea.SetActive(false);
                arrowIcon.gameObject.SetActive(false);
            }

            // A null or empty production inventory hides the output area and the arrow.
            if (realInitData.productionValues != null && realInitData.productionValues.values.Count > 0)
            {
                production.Initialize(new DisplayBuilderWidgetProductionLines.InitData
                {
                    productionValues = realInitData.productionValues,
                    isNegative = false
                });
            }
            else
            {
                outputArea.SetActive(false);
                arrowIcon.gameObject.SetActive(false);
            }
        }
    }
}
