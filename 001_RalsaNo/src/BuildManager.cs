/*
 * Enters and leaves build mode for a construction type, validates placements, places or moves map
 * objects, and records built and seen object types in the saved state. ActivateBuildMode picks an
 * input mode: either a class named by the construction's build-mode component, created by
 * reflection, or otherwise BuildInputMode. It makes that mode the active input mode and starts a
 * coroutine that closes build mode once the city is in the air. When the mode exits,
 * OnExitBuildMode clears the active mode and construction and raises onExitBuildMode. BuildObject
 * and MoveObject both pass IsMatchBuildLimits before changing the map.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
	public class BuildManager
	{
		private readonly BuildManagerState state;
		private InputManager inputManager;
		private MapManager mapManager;

		private InputModeSystem activeBuildMode;
		public ConstructionType CurrentActiveConstruction { get; protected set; }

		private ItemType workerItem;
		/// <summary>
		/// True while a build input mode is held; it is cleared only through OnExitBuildMode.
		/// </summary>
		public bool IsBuildModeActivew => activeBuildMode != null;
		public bool DidMove { get; protected set; }
		protected float EnemyBuildBlockRange;

		public BuildManager(BuildManagerState state, InputManager inputManager, MapManager mapManager)
		{
			this.state = state;
			this.inputManager = inputManager;
			this.mapManager = mapManager;

			workerItem = TypesManager.GetByKeyWithNull<ItemType>("worker");
			// Extra radius, beyond half the object's larger side, within which any enemy unit
			// blocks building.
			EnemyBuildBlockRange = GameConfig.Config.GetValue<float>("config.enemy-build-block");
			DidMove = false;
		}

		public event System.Action onExitBuildMode;

		public void ActivateBuildMode(ConstructionType construction)
		{
			// No build mode may start while the city is in the air; DuringBuildMode enforces the
			// same rule while a mode is open.
			if (TakeoffManager.IsCityInAir) return;

			var buildModeComponents = construction.TypeComponents.GetComponentsOfType<ConstructionComponentBuildMode>();
			var buildModeClass = buildModeComponents.FirstOrDefault();
			if (buildModeClass != null)
			{
				// GetInputMode returns null on any failure, which falls through to the default
				// BuildInputMode below.
				activeBuildMode = GetInputMode(buildModeClass.BuildModeClassName, construction, buildModeClass);
				if (activeBuildMode != null)
				{
					// This subscription is what resets activeBuildMode and
					// CurrentActiveConstruction when the mode ends.
					activeBuildMode.onExitMode += OnExitBuildMode;
					SystemsManager.Instance.SetActiveInputMode(activeBuildMode);
					CurrentActiveConstruction = construction;

					// Stops any earlier watcher so only one DuringBuildMode coroutine runs at a
					// time.
					if (activeCoroutine != null)
					{
						CoroutineRunner.Instance.StopCoroutine(activeCoroutine);
					}

					activeCoroutine = CoroutineRunner.Instance.StartCoroutine(DuringBuildMode());
					return;
				}
			}


			activeBuildMode = new BuildInputMode(inputManager, this, construction, mapManager.DisplayedMap, mapManager.DisplayedMapScript);
			activeBuildMode.onExitMode += OnExitBuildMode;
			SystemsManager.Instance.SetActiveInputMode(activeBuildMode);
			CurrentActiveConstruction = construction;

			if (activeCoroutine != null)
			{
				CoroutineRunner.Instance.StopCoroutine(activeCoroutine);
			}

			activeCoroutine = CoroutineRunner.Instance.StartCoroutine(DuringBuildMode());
		}

		protected Coroutine activeCoroutine = null;

		protected IEnumerator DuringBuildMode()
		{
			// Polls every frame; it ends quietly once build mode has exited, or closes build mode
			// itself when the city takes off.
			while (true)
			{
				if(activeBuildMode == null)
				{
					activeCoroutine = null;
					yield break;
				}

				if (TakeoffManager.IsCityInAir)
				{
					CloseBuildMode();
					activeCoroutine = null;
					yield break;
				}

				yield return null;
			}
		}

		public bool IsMatchBuildLimits(ConstructionType constructionType, MapInstance map, WorldPosition position, int rotation, out string errorMessage)
		{
			errorMessage = null;
			// Every build limit component must pass; the first failing one supplies errorMessage.
			var buildLimitsComponents = constructionType.TypeComponents.GetComponentsOfType<IBuildLimitsComponent>();

			foreach (var buildLimits in buildLimitsComponents)
			{
				if (!buildLimits.CanBuild(map, position, rotation, out errorMessage))
				{
					return false;
				}
			}

			var mp = new MapObjectPositionCalc(position, constructionType.ConstructedObject.Size, rotation);
			// The footprint must lie wholly on city tiles or wholly off them; the first tile sets
			// which one is expected.
			var current = map.CityAreaManager.IsCityTile(mp.gridPositions.First());
			foreach (var pos in mp.gridPositions)
			{
				var onCity = map.CityAreaManager.IsCityTile(pos);
				if (onCity != current)
				{
					errorMessage = TextUtils.GetText("messages.build.cantbuild.halfoncity");
					return false;
				}
			}

			// Example: a 3x5 object with EnemyBuildBlockRange 4 is refused if any enemy is within
			// 5/2 + 4 = 6.5 of position.
			var maxSize = Mathf.Max(constructionType.ConstructedObject.Size.x, constructionType.ConstructedObject.Size.y) / 2f;
			var distance = maxSize + EnemyBuildBlockRange;
			var enemiesNear = map.UnitsManager.UnitPositionManager.GetUnitsInRange(position, distance, x => x.Type.IsEnemy).Count;
			if (enemiesNear > 0)
			{
				errorMessage = TextUtils.GetText("messages.build.cantbuild.enemiesnear");
				return false;
			}

			return true;
		}

		// if null, no valid build location
		public MapObject BuildObject(ConstructionType constructionType, MapInstance map, WorldPosition position, int rotation, bool showErrorMessages = true, List<GameComponentState> subComponents = null, bool playAudio = true)
		{
			// The rotation argument is replaced by a value from RandomGenerator.StaticInt(0, 4).
			if (constructionType.RandomRotation)
			{
				rotation = RandomGenerator.StaticInt(0, 4);
			}

			if (!IsMatchBuildLimits(constructionType, map, position, rotation, out var errorMessage))
			{
				if (showErrorMessages)
				{
					GameUtils.ShowErrorMessageWithSound(errorMessage, "error");
				}
				return null;
			}

			if (playAudio)
			{
				AudioManager.PlayClipAtCamera("place_building");
			}
			
			var mp = new MapObjectPositionCalc(position, constructionType.ConstructedObject.Size, rotation);
			// The construction is placed at the footprint center from MapObjectPositionCalc, not
			// at the raw position.
			return map.ConstructionSystem.AddConstruction(constructionType.Id, mp.center, rotation, map, subComponents, showErrorMessages);
		}

		public MapObject MoveObject(ConstructionType constructionType, MapInstance map, WorldPosition position, int rotation, MapObject origObj, bool showErrorMessages = true)
		{
			if (constructionType.RandomRotation)
			{
				rotation = RandomGenerator.StaticInt(0, 4);
			}

			// ignoreObject holds origObj only for the duration of the limit check and is reset on
			// both the failure and success paths.
			BlockedTilesTagsManager.ignoreObject = origObj;
			if (!IsMatchBuildLimits(constructionType, map, position, rotation, out var errorMessage))
			{
				if (showErrorMessages)
				{
					GameUtils.ShowErrorMessageWithSound(errorMessage, "error");
				}
				BlockedTilesTagsManager.ignoreObject = null;
				return null;
			}

			BlockedTilesTagsManager.ignoreObject = null;

			AudioManager.PlayClipAtCamera("place_building");
			var mp = new MapObjectPositionCalc(position, constructionType.ConstructedObject.Size, rotation);
			// Nothing in this class resets DidMove, so it stays true after the first successful
			// move.
			DidMove = true;
			return map.ObjectsManager.MoveObject(origObj, mp.center, rotation);
		}

		public void EnterMoveMode(MapObject obj)
		{
			// Finds the construction type whose ConstructedObject is this object's type; with no
			// match nothing happens.
			var constructionType = TypesManager.Instance.GetAllEntities<ConstructionType>().Where(x => x.ConstructedObject == obj.Type).FirstOrDefault();
			if (constructionType != null)
			{
				var mode = new MoveInputMode(SystemsManager.Instance.InputManager, SystemsManager.Instance.BuildManager, constructionType, obj.MapInstance, obj, MapScript.DisplayedMapInstance);
				SystemsManager.Instance.SetActiveInputMode(mode);
			}
		}

		public void CloseBuildMode()
		{
			if (activeBuildMode != null)
			{
				activeBuildMode.DeactivateMode();
			}
		}

		public void MarkObjectBuilt(MapObjectType obj)
		{
			state.builtObjects.Add(obj.Id);
			PubsubManager.Instance.DispatchConstructionTypeChanged();
		}

		public void MarkObjectSeen(MapObjectType obj)
		{
			// An id already seen returns early, so the change event is dispatched only for a newly
			// seen type.
			if (state.seenObjects.Contains(obj.Id)) return;
			state.seenObjects.Add(obj.Id);
			PubsubManager.Instance.DispatchConstructionTypeChanged();
		}

		public bool IsObjectSeen(MapObjectType obj)
		{
			return state.seenObjects.Contains(obj.Id);
		}

		public bool CanBuildInTile(IBuildLimitsComponent[] buildLimits, MapInstance map, GridPosition pos)
		{
			foreach (var buildLimit in buildLimits)
			{
				if (!buildLimit.IsValidTile(map, pos)) return false;
			}

			return true;
		}

		public bool IsConstructionAvailable(ConstructionType construction)
		{
			// A construction counts as available when unlocked or when at least one free building
			// of it remains.
			return construction.IsUnlocked || GameUtils.GetFreeBuildingsAmount(construction) > 0;
		}

		protected InputModeSystem GetInputMode(string inputModeClassName, ConstructionType construction, ConstructionComponentBuildMode buildModeComponent)
		{
			try
			{
				// The class name is resolved in BuildInputMode's namespace; e.g. with namespace
				// RalsaNo, "X" becomes "RalsaNo.X".
				var namePrefix = typeof(BuildInputMode).Namespace;
				if (!string.IsNullOrEmpty(namePrefix))
				{
					namePrefix += ".";
				}
				var fullName = namePrefix + inputModeClassName;
				// The named class needs a constructor accepting these six arguments in this order.
				var args = new object[] { inputManager, this, construction, mapManager.DisplayedMap, mapManager.DisplayedMapScript, buildModeComponent };

				// Type.GetType with a name that is not assembly-qualified searches only the
				// calling assembly and mscorlib, and returns null when not found.
				var type = System.Type.GetType(fullName);
				if (type == null)
				{
					Debug.LogException(new LoggedException("Class not found: {0}. Build input mode of construction {1}",
						new object[] { fullName, construction.Key }));
					return null;
				}
				InputModeSystem result;
				try
				{
					// The as cast yields null when the created type is not an InputModeSystem,
					// which is handled below.
					result = System.Activator.CreateInstance(type, args) as InputModeSystem;
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
					Debug.LogException(new LoggedException("Error creating input mode {0} of construction {1}",
						new object[] { fullName, construction.Key }));
					return null;
				}
				if (result == null)
				{
					Debug.LogException(new LoggedException("Can't create input mode {0} of construction {1}",
						new object[] { fullName, construction.Key }));
					return null;
				}
				return result;
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
				Debug.LogErrorFormat("Error instantiating build mode for construction " + construction.Key);
				return null;
			}
		}

		protected void OnExitBuildMode()
		{
			// Invoked from the input mode's onExitMode event.
			activeBuildMode = null;
			CurrentActiveConstruction = null;
			onExitBuildMode?.Invoke();
		}
	}
}
