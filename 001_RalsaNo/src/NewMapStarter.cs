/*
 * Fills the existing city map with a newly generated area. It hides the current display, resets
 * map time and regenerates into the same MapInstance with the given generator id and parameters.
 * It raises world difficulty when the new map is harder, then moves the player back to the start
 * point and the camera to the command center.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
	public class NewMapStarter
	{
		public void LoadNewMap(SystemsManager systemsManager, GameState gameState, string mapGenId, MapGenParams genParams)
		{
			Utils.StartProfiler("Destroying map display");
			systemsManager.MapManager.DisplayMap(null);
			Utils.EndProfiler("Destroying map display");
			systemsManager.TimeManager.ResetTimeInMap();
			Utils.StartProfiler("Generating new map");
			var mapInstance = GenerateMap(mapGenId, genParams, systemsManager);
			Utils.EndProfiler("Generating new map");
			mapInstance.NewMapGenerated();
			// World difficulty only rises here; an easier map leaves it unchanged.
			if(genParams.mapDifficulty > systemsManager.MapManager.WorldDifficulty)
				systemsManager.MapManager.SetWorldDifficulty(genParams.mapDifficulty, true);
			PlayerCharacter.Instance.MoveBackToStartPoint();

			var commandCenterType = TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectCommandCenter);
			var commandCenterInstance = mapInstance.ObjectsManager.GetObjectsOfType(commandCenterType).FirstOrDefault();
			systemsManager.CameraScript.ClearSeen();
			systemsManager.CameraScript.PositionCamera(commandCenterInstance?.CenterPosition ?? new WorldPosition(0,0));
		}
		
		protected MapInstance GenerateMap(string mapGenId, MapGenParams genParams, SystemsManager systemsManager)
		{
			var layers = new List<System.Type>();
			layers.Add(typeof(MapGenTerrainsFromIds));
			
			var mapGenConfig = GameConfig.Config.GetChild("mapgen."+mapGenId);
			var map = systemsManager.MapManager.CityMap;
			var mapSize = Mathf.RoundToInt(StatModifiersManager.Instance.ApplyModifiers(0, null, "df-map-size"));
			var generator = new TileBasedMapGenerator(mapGenConfig, mapSize, layers, TypesManager.Instance);
			generator.SetData("~~mapresult~~", map);
			generator.SetData("dist-config", genParams);
			// City tiles and the expansion tiles to keep free are passed to the generator together
			// as one set of positions.
			generator.SetData("~~city-positions~~", 
				new HashSet<GridPosition>(map.CityAreaManager.CityTiles.Concat(map.CityManager.CityQuadManager.GetExpansionTilesToKeepFree())));
			map.SetGenParams(genParams);
			generator.GenerateMap();
			return map;
		}
	}
}
