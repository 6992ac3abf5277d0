/*
 * Each tick offers all shared research-point items to the current research, then removes from
 * shared storage only the amount that AdvanceResearch reports as consumed.
 */
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
	public class ResearchSystem
	{
		protected DisabledObjectsSystem disableSystem;
		protected ResearchManager researchManager;
		protected ResearchType lastResearch;

		private ItemType researchItem;

		public ResearchSystem(ResearchManager researchManager, MapInstance map)
		{
			this.researchManager = researchManager;
			this.disableSystem = map.DisableSystem;

			lastResearch = researchManager.CurrentResearch;

			researchItem = TypesManager.Instance.GetByKey<ItemType>("research-points");
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			ResearchType researchType = researchManager.CurrentResearch;
			if (researchType == null) return;

			if (DebugSettings.Instance.instantResearch)
			{
				// After an instant completion the research counts as complete, so AdvanceResearch
				// returns 0 and no points are taken.
				researchManager.CompleteResearch(researchType);
			}

			int consumeValue = GameUtils.GetSharedItemCount(researchItem);
			int consumed = researchManager.AdvanceResearch(researchType, consumeValue);

			GameUtils.RemoveSharedCosts(researchItem, consumed);
		}
	}
}
