/*
 * Demand view of a research's costs that reports each item type as still wanted (1) or not wanted
 * (0), and reports nothing while uninitialized.
 */
using Infrastructure;
using RalsaNo;
using UnityEngine;

namespace RalsaNo
{
	public class ResearchDemandInventory : IDemandInventory
	{
		protected IReadOnlyInventory costs;
		protected IReadOnlyInventory supplied;

		public void Reset()
		{
			costs = null;
			supplied = null;
		}

		public void Initialize(IReadOnlyInventory costs, IReadOnlyInventory supplied)
		{
			this.costs = costs;
			this.supplied = supplied;
		}

		public int GetItemCount(ItemType itemType)
		{
			if (costs == null) return 0;

			// Costs of 5 and supplied 3 give 2, clamped to 1; supplied 6 gives -1, clamped to 0.
			return Mathf.Clamp(costs.GetItemCount(itemType) - supplied.GetItemCount(itemType), 0, 1);
		}

		public bool HasInventory(IReadOnlyInventory other)
		{
			if (costs == null) return false;

			foreach (IReadOnlyItemInstance item in other)
			{
				if (GetItemCount(item.ItemType) > 0)
				{
					return true;
				}
			}

			return false;
		}
	}
}
