/*
 * Owns the city map and the map currently shown on screen, and raises world difficulty over time.
 * The constructor rebuilds the city map from saved state if one exists and hooks the pre-save
 * event so the city map can prepare itself before saving. DisplayMap creates the scene object for
 * a map and frames the vision cameras on it, or tears that scene object down when given null.
 * Simulate steps the city map and the displayed scene each frame and, when increasing difficulty
 * is on, adds time toward the next difficulty level.
 */
using System;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;
using UnityEngine.Serialization;

namespace RalsaNo
{
	public class MapManager
	{
		private MapManagerState state;

		private MapInstance.SystemReferences systemReferences;

		private MapInstance displayedMap;

		private MapInstance cityMap;

		private PubsubManager pubsub;

		private Camera[] visionCameras;

		private RangeDefintions<float> cyclesPerDifficulty;

		public MapInstance DisplayedMap => displayedMap;

		public MapScript DisplayedMapScript => MapScript.DisplayedMapInstance;

		public MapInstance CityMap => cityMap;

		public int MapNumber => state.mapNumber;
		public int WorldDifficulty => state.worldDifficulty;

		public MapManager(MapManagerState state, MapInstance.SystemReferences systemReferences, Camera[] visionCameras)
		{
			this.state = state;
			this.systemReferences = systemReferences;
			this.visionCameras = visionCameras;
			pubsub = systemReferences.pubsub;
			pubsub.onBeforeSavingGame += BeforeSavingGame;
			CacheCityMap(null);
			displayedMap = null;
			cyclesPerDifficulty = new RangeDefintions<float>(GameConfig.Config.GetChild("difficulty.cycles-per-world-difficulty"));
		}

		public MapInstance CreateCityMap(GridPosition size, int[,] terrainIds, MapGenParams genParams)
		{
			state.cityMap = new MapState(size, terrainIds);
			CacheCityMap(genParams);
			return cityMap;
		}

		public void DisplayMap(MapInstance map)
		{
			// A new map is shown only when none is displayed, so switching maps needs a
			// DisplayMap(null) call first.
			if (map != null && MapScript.DisplayedMapInstance == null)
			{
				MapScript mapScript = MapScript.CreateMap();
				MapScript.DisplayedMapInstance = mapScript;
				displayedMap = map;
				mapScript.Initialize(map, systemReferences.systemsManager);
				foreach (Camera camera in visionCameras)
				{
					// Each camera keeps its height and is moved to the top-right corner, then back
					// by half of it; its orthographic size is then set to its resulting z.
					camera.transform.position = map.Size.ToWorldTopRight().ToVector3(camera.transform.position.y);
					camera.transform.position -= map.Size.ToWorldTopRight().ToVector3() / 2f;
					camera.orthographicSize = camera.transform.position.z;
				}

				pubsub.DispatchDisplayMapChanged(map);
			}

			if (map == null && MapScript.DisplayedMapInstance != null)
			{
				UnityEngine.Object.Destroy(MapScript.DisplayedMapInstance.gameObject);
				MapScript.DisplayedMapInstance = null;
			}
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			cityMap.Simulate(deltaTime, unscaledTime);
			MapScript.DisplayedMapInstance?.Simulate(deltaTime, unscaledTime);
			if (SystemsManager.Instance.GameState.increasingDifficulty)
			{
				// A modifier result above 1 slows difficulty growth. With a divisor of 2, one real
				// second adds 0.5 to the timer.
				float difficultyTimeDivisor = StatModifiersManager.Instance.ApplyModifiers(1f, null, "global-difficulty-time");
				difficultyTimeDivisor = StatModifiersManager.Instance.ApplyModifiers(difficultyTimeDivisor, null, "df-global-difficulty-time");
				state.timeInDifficulty += deltaTime / difficultyTimeDivisor;
				// The threshold comes from config per difficulty level, in cycles. For example, 3
				// cycles of 60 seconds each gives 180 timer seconds; at 179.8 plus 0.5 the level
				// rises by one and the timer restarts at 0, dropping the 0.3 excess, so at most
				// one level is gained per frame.
				float timeForNextDifficulty = cyclesPerDifficulty.GetValue(state.worldDifficulty) * GameConfig.CycleTimeInSeconds;
				if (state.timeInDifficulty >= timeForNextDifficulty)
				{
					SetWorldDifficulty(state.worldDifficulty + 1);
				}
			}
		}

		public void IncreaseMapNumber()
		{
			state.mapNumber++;
		}

		public void SetWorldDifficulty(int difficulty, bool resetTimer = true)
		{
			Debug.Log("World difficulty set to: " + difficulty);
			state.worldDifficulty = difficulty;
			// With resetTimer false the accumulated time carries over, so if it already meets the
			// new level's threshold, the next Simulate raises the level again.
			if (resetTimer)
			{
				state.timeInDifficulty = 0f;
			}
		}

		protected void CacheCityMap(MapGenParams genParams)
		{
			if (state.cityMap != null)
			{
				cityMap = MapInstance.CreateMapInstance(state.cityMap, genParams, systemReferences, SystemsManager.Instance.PubsubManager.DispatchCityMapSet);
			}
		}

		protected void BeforeSavingGame()
		{
			cityMap.BeforeSavingGame();
		}
	}
}
