/*
 * Central event hub in which each event is paired with a Dispatch method that raises it, and
 * raising an event with no subscribers does nothing. Handlers run synchronously in subscription
 * order on the calling thread, and an exception from one stops those after it.
 */
using System;

using Infrastructure;

using UnityEngine;

namespace RalsaNo
{
	public class PubsubManager : MonoBehaviour
	{
		private static PubsubManager _instance;

		public static PubsubManager Instance
		{
			get
			{
				// Unity's null check is also true for a destroyed component, so after the hub is
				// destroyed the next access creates a fresh GameObject and component, and
				// subscriptions made on the old one are lost.
				if (_instance == null)
				{
					_instance = new GameObject("PubSub").AddComponent<PubsubManager>();
				}

				return _instance;
			}
		}

		public event Action<MapInstance> cityMapSet;

		public void DispatchCityMapSet(MapInstance cityMap)
		{
			cityMapSet?.Invoke(cityMap);
		}

		public event Action<PlayerCharacter> playerCharacterSet;

		public void DispatchPlayerCharacterSet(PlayerCharacter playerCharacter)
		{
			playerCharacterSet?.Invoke(playerCharacter);
		}

		public event Action<Unit> onPlayerUnitSet;

		public void DispatchPlayerUnitSet(Unit playerUnit)
		{
			onPlayerUnitSet?.Invoke(playerUnit);
		}

		public event Action<float, float> timePassed;

		public void DispatchTimePassed(float deltaTime, float unscaledTime)
		{
			timePassed?.Invoke(deltaTime, unscaledTime);
		}

		public event Action<Unit[]> unitsSelected;

		public void DispatchUnitsSelected(Unit[] units)
		{
			unitsSelected?.Invoke(units);
		}

		public event Action<MapInstance> displayMapChanged;

		public void DispatchDisplayMapChanged(MapInstance map)
		{
			displayMapChanged?.Invoke(map);
		}

		/// <summary>
		/// Raised before a game is saved; MapManager subscribes to it so the city map can prepare
		/// its state.
		/// </summary>
		public event Action onBeforeSavingGame;

		public void DispatchBeforeSavingGame()
		{
			onBeforeSavingGame?.Invoke();
		}

		public event Action<ConstructionType, MapObject> onConstructionDone;

		public void DispatchConstructionDone(ConstructionType construction, MapObject obj)
		{
			onConstructionDone?.Invoke(construction, obj);
		}

		public event Action onConstructionTypeChanged;

		public void DispatchConstructionTypeChanged()
		{
			onConstructionTypeChanged?.Invoke();
		}

		public event Action onGameLoaded;

		public void DispatchOnGameLoaded()
		{
			onGameLoaded?.Invoke();
		}

		public event Action<CraftingType, int> onItemCrafted;

		public void DispatchOnItemCrafted(CraftingType craft, int amount)
		{
			onItemCrafted?.Invoke(craft, amount);
		}

		public event Action<int> onBlockerMapChanged;

		public void DispatchBlockerMapChanged(int mapId)
		{
			onBlockerMapChanged?.Invoke(mapId);
		}

		public event Action onBalanceDirty;

		public void DispatchBalanceDirty()
		{
			onBalanceDirty?.Invoke();
		}

		public event Action<ResearchType> onResearchComplete;

		public void DispatchResearchComplete(ResearchType research)
		{
			onResearchComplete?.Invoke(research);
		}
	}
}
