/*
 * Hover widget that draws one production line per inventory entry, negating the values when
 * isNegative is set.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class DisplayBuilderWidgetProductionLines : DisplayBuilderWidgetBase
    {
        public class InitData
        {
            public AccurateInventory productionValues;
            public bool isNegative;
        }
        
        [SerializeField] protected Transform ongoingCostsParent;
        
        public override void Initialize(object initData)
        {
            if (initData == null)
                return;

            InitData createInitData = initData as InitData;
            
            if (createInitData == null)
            {
                Utils.LogException($"initData for DisplayBuilderWidgetProductionLines not a DisplayBuilderWidgetProductionLines.InitData but a {initData.GetType()}");
                return;
            }

            // Removes earlier lines, so calling Initialize again does not duplicate them.
            ongoingCostsParent.DestroyChildren();
            foreach (var citiCost in createInitData.productionValues.values)
            {
                // With isNegative set, an amount of 3 is drawn as -3.
                ProductionLineScript.AddLine(ongoingCostsParent, citiCost.Key, createInitData.isNegative ? -citiCost.Value : citiCost.Value, null, null, null);
            }
        }
    }
}
