/*
 * Creates and holds the single scene-persistent object that owns the game-wide type registries,
 * built from saved game state. CreateNew adds the component, whose Awake claims the static
 * instance. InitializeSystems then builds the TypeIdsManager from the state and the TypesManager
 * on top of it, and publishes that TypesManager as its class's static instance. Update does
 * nothing until initialization has finished.
 */
using Infrastructure;

using RalsaNo.State;

using UnityEngine;

namespace RalsaNo
{
	public class GlobalSystemsManager : MonoBehaviour
	{
		private static GlobalSystemsManager _instance;

		private bool initialized;

		public static GlobalSystemsManager Instance => _instance;

		public TypeIdsManager TypeIdsManager { get; protected set; }

		public TypesManager TypesManager { get; protected set; }

		public static GlobalSystemsManager CreateNew(GameState state)
		{
			GlobalSystemsManager globalSystemsManager = new GameObject(typeof(GlobalSystemsManager).Name).AddComponent<GlobalSystemsManager>();
			globalSystemsManager.InitializeSystems(state);
			DontDestroyOnLoad(globalSystemsManager.gameObject);
			return globalSystemsManager;
		}

		public static void DestroyInstance()
		{
			if (_instance != null)
			{
				Destroy(_instance.gameObject);
				_instance = null;
			}
		}

		private void Awake()
		{
			// A second copy logs an error and destroys its own GameObject, leaving the instance
			// registered first in place.
			if (_instance != null && _instance != this)
			{
				Debug.LogException(new LoggedException("Duplicate GlobalSystemsManager"));
				Destroy(base.gameObject);
			}
			else
			{
				_instance = this;
			}
		}

		private void Update()
		{
			if (initialized)
			{
				SimulateSystems();
			}
		}

		private void OnDestroy()
		{
			// Each static is cleared only if it still points at this object, so destroying a stale
			// duplicate leaves the live ones intact.
			if (_instance == this)
			{
				_instance = null;
			}

			if (TypesManager.Instance == TypesManager)
			{
				TypesManager.SetInstance(null);
			}
		}

		public void InitializeSystems(GameState gameState)
		{
			if (initialized)
			{
				Debug.LogException(new LoggedException("Trying to intialize systems manager twice"));
				return;
			}

			if (_instance != null && _instance != this)
			{
				Debug.LogException(new LoggedException("Duplicate SystemsManager"));
				Destroy(base.gameObject);
				return;
			}

			_instance = this;
			TypeIdsManager = new TypeIdsManager(gameState.typeIdsManagerState);
			TypesManager = new TypesManager(TypeIdsManager);
			TypesManager.SetInstance(TypesManager);
			initialized = true;
			Debug.Log("Global Systems Initialized");
		}

		private void SimulateSystems()
		{
		}
	}
}
