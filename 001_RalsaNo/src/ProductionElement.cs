using Infrastructure;
using RalsaNo;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

namespace RalsaNo
{
	// Producer is an abstraction of an object that consumes costs and produces output. 
	public class ProductionElement
	{
		// Required to be in GameComponent to implement GetState/SetState
		[Serializable]
		public class State
		{
			/// <summary>
			/// Keyed by item type id so the state can be serialized; values are the raw progress
			/// floats.
			/// </summary>
			public Dictionary<int, float> costItemProgress;
			public Dictionary<int, float> produceItemProgress;
			public State()
			{
				costItemProgress = new Dictionary<int, float>();
				produceItemProgress = new Dictionary<int, float>();
			}
		}

		public struct ProductionStatNames
		{
			public StatModifierType speed;
			public StatModifierType inputAmount;
			public StatModifierType outputAmount;

			public ProductionStatNames(string speed, string inputAmount, string outputAmount)
			{
				this.speed = TypesManager.GetByKeyWithNull<StatModifierType>(speed);
				this.inputAmount = TypesManager.GetByKeyWithNull<StatModifierType>(inputAmount);
				this.outputAmount = TypesManager.GetByKeyWithNull<StatModifierType>(outputAmount);
			}
		}

		public CostOrProductionValues CostValues { get; protected set; }
		/// <summary>
		/// Stores the progression of the production of the produce items,
		/// from 0f to 1f is the production of a produce item,
		/// 1f equals one produce item. After this, if the side effects
		/// are not removed, the value will go negative.
		/// 
		/// (So what it means is that it represents the amount of produce items produced
		/// </summary>
		public CostOrProductionValues ProducedValues { get; protected set; }
		/// <summary>
		/// The non rounded amount of items needed for producing.
		/// Only has items while it's making progress, it will have
		/// 1.00001 producing items, but it will stop progressing,
		/// until more input materials arrive.
		/// </summary>
		public Inventory NeedConsume { get; protected set; }
		/// <summary>
		/// The rounded amount of produced items, all these items can
		/// be taken away.
		/// </summary>
		public Inventory ProducedReady { get; protected set; }

		protected ProductionElement.State state;
		protected IProductionOwner owner;
		protected int outputItems;
		protected ProductionStatNames statNames;

		/// <summary>
		/// Full once every produce type has a ready item. It is never full when nothing is
		/// produced.
		/// </summary>
		public bool IsOutputFull
		{
			get
			{
				return (ProducedValues.TypesCount > 0 && !(ProducedValues.TypesCount > ProducedReady.TypesCount));
			}
		}

		public ProductionElement(State state, IProductionOwner owner, AccurateInventory costPerCycle,
				AccurateInventory producePerCycle, ProductionStatNames statNames, ProductionModifierParams modifiersData)
		{
			this.state = state;
			this.owner = owner;
			NeedConsume = new Inventory();
			ProducedReady = new Inventory();
			this.statNames = statNames;

			CostValues = new CostOrProductionValues(costPerCycle, modifiersData, GetModifierInputSpeed);
			foreach (var item in costPerCycle.values)
			{
				// Progress at or below zero means the next unit is still owed. For example, -0.3
				// gives floor(1.3) = 1 item to consume.
				var consumed = state.costItemProgress.GetOrDefault(item.Key.Id, 0f);
				CostValues.SetProgress(item.Key, consumed);
				if (consumed <= 0f)
				{
					NeedConsume.AddItem(item.Key, Mathf.FloorToInt(1f - consumed));
				}
			}

			ProducedValues = new CostOrProductionValues(producePerCycle, modifiersData, GetModifierOutputSpeed);
			foreach (var item in producePerCycle.values)
			{
				var progress = state.produceItemProgress.GetOrDefault(item.Key.Id, 0f);
				ProducedValues.SetProgress(item.Key, progress);
				// Whole units at or above 1 are takeable. For example, 2.4 gives 2 ready items.
				if (progress >= 1f)
				{
					ProducedReady.AddItem(item.Key, Mathf.FloorToInt(progress));
				}
			}
		}

		/// <summary>
		/// Cost progress drains and produce progress grows by deltaTime / time-per-unit. For
		/// example, dt 2 with 4 s per unit moves progress by 0.5.
		/// </summary>
		public void Simulate(float deltaTime, float unscaledTime)
		{
			// Zero delta would only rewrite identical state, so it exits early.
			if (deltaTime == 0) 
				return;

			// Consume
			foreach (var pair in CostValues.TimePerUnit.values)
			{
				var consumedCount = deltaTime / pair.Value;
				var newProgress = CostValues.unitProgress.values[pair.Key] -= consumedCount;
				state.costItemProgress[pair.Key.Id] = newProgress;
				if (newProgress <= 0f)
				{
					NeedConsume.SetItemCount(pair.Key, Mathf.FloorToInt(1f - newProgress));
				};
			}

			// Produced
			foreach (var pair in ProducedValues.TimePerUnit.values)
			{
				// Production stops advancing while any unit of that item waits to be taken, so
				// progress stays below 2.
				if (pair.Value <= 0f || ProducedReady.GetItemCount(pair.Key) <= 0)
				{
					var producedCount = deltaTime / pair.Value;
					var newProgress = ProducedValues.unitProgress.values[pair.Key] += producedCount;
					state.produceItemProgress[pair.Key.Id] = newProgress;
					if (newProgress >= 1f)
					{
						ProducedReady.SetItemCount(pair.Key, Mathf.FloorToInt(newProgress));
					}
				}
			}
		}

		public void AllCostsConsumed()
		{
			foreach (var item in NeedConsume.Items)
			{
				var newProgress = CostValues.unitProgress.values[item.ItemType] += item.Amount;
				state.costItemProgress[item.ItemType.Id] = newProgress;
				// It should be at zero then
			}
			NeedConsume.Clear();
		}

		/// <summary>
		/// Adding the consumed amount pays back the owed units and moves progress back toward or
		/// above zero.
		/// </summary>
		public void CostsConsumed(ItemType item, int amount)
		{
			NeedConsume.RemoveItem(item, amount);
			var newProgress = CostValues.unitProgress.values[item] += amount;
			state.costItemProgress[item.Id] = newProgress;
			// It should be <= zero;
		}
		
		/// <summary>
		/// Only the count actually removed is subtracted, so a request larger than the ready amount
		/// can't drive progress negative.
		/// </summary>
		public void ProductionRemoved(ItemType item, int amount)
		{
			int removed = ProducedReady.RemoveItem(item, amount);
			var newProgress = ProducedValues.unitProgress.values[item] -= removed;
			state.produceItemProgress[item.Id] = newProgress;
			// It should be < one at this point?
		}

		
		/// <summary>
		/// Input amount and speed modifiers are applied in turn to a base of 1. A missing stat type
		/// skips its step.
		/// </summary>
		protected float GetModifierInputSpeed(ProductionModifierParams modifiersData)
		{
			float result = 1f;
			if (statNames.inputAmount != null)
			{
				result = StatModifiersManager.Instance.ApplyModifiers(result, modifiersData.entity, statNames.inputAmount, modifiersData.specifiers);
			}
			if (statNames.speed != null)
			{
				result = StatModifiersManager.Instance.ApplyModifiers(result, modifiersData.entity, statNames.speed, modifiersData.specifiers);
			}
			return result;
		}

		protected float GetModifierOutputSpeed(ProductionModifierParams modifiersData)
		{
			float result = 1f;
			if (statNames.outputAmount != null)
			{
				result = StatModifiersManager.Instance.ApplyModifiers(result, modifiersData.entity, statNames.outputAmount, modifiersData.specifiers);
			}
			if (statNames.speed != null)
			{
				result = StatModifiersManager.Instance.ApplyModifiers(result, modifiersData.entity, statNames.speed, modifiersData.specifiers);
			}
			return result;
		}
	}
}
