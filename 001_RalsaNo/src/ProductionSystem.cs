/*
 * Runs every production building each tick and reports their net effect to the economy balance.
 * Components arrive through the object manager's add and remove handlers and are kept in
 * allProductions. Simulate clears the per-tick flags. For each production it then pays input
 * costs, pushes finished items out, raises or clears missing-input and output-full warnings, and
 * feeds a moving average of active ticks; the recipe advances only when inputs are paid and output
 * has room. UpdateBalance then sums recipe costs, and output scaled by that average, at most once
 * per tick.
 */
using Infrastructure;
using RalsaNo.State;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
	public class ProductionSystem : BalanceAffector
	{
		protected DisabledObjectsSystem disableSystem;
		protected HashSet<MapObjectComponentProduction> countedProductions;
		protected HashSet<MapObjectComponentProduction> allProductions;

		public bool HasResearch { get; protected set; }

		protected WarningComponentHolder<ItemType> warningComponents = new WarningComponentHolder<ItemType>();
		protected WarningComponentHolder<MapObjectComponentProduction> outputFullWarnings = new WarningComponentHolder<MapObjectComponentProduction>();

		protected EconomyManager economyManager;
		protected ProductionSystemState state;
		protected Dictionary<MapObjectComponentProduction, MovingAverageCounter> averageCounters = new Dictionary<MapObjectComponentProduction, MovingAverageCounter>();

		/// <summary>
		/// Set once UpdateBalance has run since the last Simulate; Simulate clears it, so the
		/// balance is rebuilt at most once per tick.
		/// </summary>
		protected bool updatedBalance;

		public ProductionSystem(ProductionSystemState state, MapInstance map, EconomyManager economyManager)
		{
			this.state = state;
			disableSystem = map.DisableSystem;

			countedProductions = new HashSet<MapObjectComponentProduction>();
			allProductions = new HashSet<MapObjectComponentProduction>();
			this.economyManager = economyManager;

			map.ObjectsManager.RegisterComponentHandler<MapObjectComponentProduction>(AddProductionComponent, RemoveProductionComponent);
		}

		public void AddProductionComponent(MapObjectComponentProduction component)
		{
			allProductions.Add(component);
		}

		public void RemoveProductionComponent(MapObjectComponentProduction component)
		{
			allProductions.Remove(component);
			RemoveAllWarnings(component);
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			// While the city is airborne, no production runs and the per-tick flags are left as
			// they were.
			if (TakeoffManager.IsCityInAir) return;

			updatedBalance = false;
			HasResearch = false;

			foreach (MapObjectComponentProduction prod in allProductions)
			{
				SimulateProduction(prod, deltaTime, unscaledTime);
			}
		}

		public void SetNewProduction(MapObjectComponentProduction prod, ProductionType recipe)
		{
			prod.SetSelectedProduction(recipe);
			// Dropping the counter resets efficiency to 0 for the new recipe until that recipe has
			// active ticks of its own.
			averageCounters.Remove(prod);

			RalsaNo.PubsubManager.Instance.DispatchBalanceDirty();
		}

		protected override void UpdateBalance()
		{
			if (updatedBalance) return;
			updatedBalance = true;

			ClearBalance();

			foreach (MapObjectComponentProduction prod in allProductions)
			{
				// Manually disabled buildings and ones with no recipe add nothing. Input costs
				// count in full while output is scaled by efficiency, so 4 units per cycle at
				// efficiency 0.5 adds 2.
				if (!prod.Map.UpkeepSystem.IsManuallyDisabled(prod.MapObject) && prod.CurrentProduction != null)
				{
					balanceCosts.Add(prod.ProductionElement.CostValues.UnitsPerCycle);
					balanceProduced.Add(prod.ProductionElement.ProducedValues.UnitsPerCycle.MakeCopy().Mul(GetEfficiency(prod)));
				}
			}
		}

		/// <summary>
		/// Efficiency is the moving average fed by UpdateEfficiency, or 0 when no counter exists
		/// yet.
		/// </summary>
		protected float GetEfficiency(MapObjectComponentProduction prod)
		{
			var counter = averageCounters.GetOrDefault(prod);
			if (counter == null) return 0;
			if (counter.Average != float.NaN) return counter.Average;
			return 0;
		}

		protected void SimulateProduction(MapObjectComponentProduction prod, float deltaTime, float unscaledTime)
		{
			// Cleared first, so every early return below leaves the building marked as not
			// producing.
			prod.IsProducing = false;
			if (prod.CurrentProduction == null) return;

			if (prod.CurrentProduction.IsResearch)
			{
				HasResearch = true;
				// A research recipe with nothing being researched stops here without consuming
				// inputs, but HasResearch is still set.
				if (SystemsManager.Instance.ResearchManager.CurrentResearch == null)
				{
					return;
				}
			}

			MapObject mapObject = prod.MapObject;
			if (prod is MapObjectComponentResourceHarvester resHarvester && resHarvester.DestroyIfNeeded())
			{
				return;
			}

			if (!disableSystem.IsObjectEnabled(mapObject))
			{
				RemoveAllWarnings(prod);
				// When the disable system turned the object off, the average decays with 0
				// samples; a manually disabled building keeps its counter unchanged.
				if (!prod.Map.UpkeepSystem.IsManuallyDisabled(prod.MapObject))
				{
					UpdateEfficiency(prod, false, deltaTime);
				}
				return;
			}

			ProductionElement productionElement = prod.ProductionElement;

			bool canPerformProduction = true;

			if (!productionElement.NeedConsume.IsEmpty)
			{
				// Iterates a snapshot because CostsConsumed changes NeedConsume inside the loop;
				// an item is marked consumed only when RemoveCosts reports success.
				foreach (IReadOnlyItemInstance item in productionElement.NeedConsume.ToArray())
				{
					if (prod.RemoveCosts(item.ItemType, item.Amount))
					{
						productionElement.CostsConsumed(item.ItemType, item.Amount);
					}
				}
			}

			if (!productionElement.NeedConsume.IsEmpty)
			{
				AddMissingResourcesWarning(prod);
				canPerformProduction = false;
			}
			else
			{
				RemoveResourceWarnings(prod);
			}

			if (!productionElement.ProducedReady.IsEmpty)
			{
				foreach (IReadOnlyItemInstance item in productionElement.ProducedReady.ToArray())
				{
					// ProductionRemoved is given the count that AddProducedItems returns, not
					// item.Amount.
					int potentialAdd = prod.AddProducedItems(item.ItemType, item.Amount);
					productionElement.ProductionRemoved(item.ItemType, potentialAdd);
				}
			}

			if (productionElement.IsOutputFull)
			{
				AddOutputFullWarning(prod);
				canPerformProduction = false;
			}
			else
			{
				RemoveOutputFullWarning(prod);
			}

			prod.IsProducing = canPerformProduction;

			// Efficiency follows inputs only, so a building that has its inputs but a full output
			// still counts as active.
			bool isActiveForBalance = productionElement.NeedConsume.IsEmpty;
			UpdateEfficiency(prod, isActiveForBalance, deltaTime);

			if (canPerformProduction)
			{
				productionElement.Simulate(deltaTime, unscaledTime);
			}
		}

		protected void AddMissingResourcesWarning(MapObjectComponentProduction prod)
		{
			GameUtils.AddMissingItemsWarnings(prod.ProductionElement.NeedConsume, warningComponents, prod.MapObject,
				"Insufficient Resources\n\nThis building is missing raw materials required for production.");
		}

		protected void AddOutputFullWarning(MapObjectComponentProduction prod)
		{
			if (prod.CurrentProduction.IsSuppressOutputFullWarning)
			{
				return;
			}

			if (outputFullWarnings.GetWarningComponent(prod.MapObject, prod) == null)
			{
				outputFullWarnings.AddWarning(prod.MapObject, prod, new MapObjectWarningData("outfull",
					"warningicon_warning",
					() => "Output Full\n\nProduction can not proceed until produced resources are sent from the building."));
			}
		}

		protected void RemoveResourceWarnings(MapObjectComponentProduction prod)
		{
			warningComponents.RemoveAllWarnings(prod.MapObject);
		}

		protected void RemoveOutputFullWarning(MapObjectComponentProduction prod)
		{
			outputFullWarnings.RemoveWarning(prod.MapObject, prod);
		}

		protected void RemoveAllWarnings(MapObjectComponentProduction prod)
		{
			RemoveResourceWarnings(prod);
			RemoveOutputFullWarning(prod);
		}

		/// <summary>
		/// The counter is created on the first active tick, so a building that has never been
		/// active has none and its inactive ticks add nothing. After that, each tick adds 1 when
		/// active and 0 otherwise.
		/// </summary>
		protected void UpdateEfficiency(MapObjectComponentProduction prod, bool isActiveForBalance, float deltaTime)
		{
			var counter = averageCounters.GetOrDefault(prod);

			if (isActiveForBalance)
			{
				if (counter == null)
				{
					counter = averageCounters[prod] = new MovingAverageCounter(1, 20);
				}

				counter.Count(1, deltaTime);
			}
			else if (counter != null)
			{
				counter.Count(0, deltaTime);
			}
		}
	}
}
