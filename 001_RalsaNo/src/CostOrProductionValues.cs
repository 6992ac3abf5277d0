using Infrastructure;
using System;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Can be used both for Produced items and for Costs.
	/// 
	/// It represents the cycle, so values get multiplied by a cycle
	/// and changes in production speed are seen as units being produced in more cycles.
	/// </summary>
	public class CostOrProductionValues
	{
		protected AccurateInventory unitsPerCycle;
		protected AccurateInventory timePerUnit;
		public AccurateInventory unitProgress;
		protected ProductionModifierParams modifiersData;
		protected Func<ProductionModifierParams, float> modifierGetter;

		public int TypesCount
		{
			get
			{
				return unitsPerCycle.values.Count;
			}
		}

		public AccurateInventory UnitsPerCycle
		{
			get
			{
				// Scaled by the current modifier on every read; the stored base is copied, not
				// changed.
				return unitsPerCycle.MakeCopy().Mul(GetUnitsPerCycleModifier());
			}
		}

		public AccurateInventory TimePerUnit
		{
			get
			{
				// Time scales inversely. A modifier of 0 gives 1/0, an infinite time per unit,
				// which stops progress.
				return timePerUnit.MakeCopy().Mul(1f / GetUnitsPerCycleModifier());
			}
		}

		public CostOrProductionValues(AccurateInventory unitsPerCycle, ProductionModifierParams modifiersData, Func<ProductionModifierParams, float> modifierGetter)
		{
			this.unitsPerCycle = unitsPerCycle;
			this.unitProgress = new AccurateInventory();
			this.timePerUnit = new AccurateInventory();
			this.modifiersData = modifiersData;
			this.modifierGetter = modifierGetter;

			foreach (var pair in unitsPerCycle.values)
			{
				// Seconds per unit is the cycle time divided by units per cycle. For example, 60 s
				// with 3 units gives 20 s.
				timePerUnit.values[pair.Key] = GameConfig.CycleTimeInSeconds / pair.Value;
			}
		}

		public void SetProgress(ItemType item, float progress)
		{
			unitProgress.values[item] = progress;
		}

		public float GetUnitsPerCycleModifier()
		{
			if (modifierGetter != null)
			{
				// Clamped to zero so a negative modifier can't reverse progress.
				return Mathf.Max(0, modifierGetter(modifiersData));
			}
			return 1.0f;
		}
	}
}
