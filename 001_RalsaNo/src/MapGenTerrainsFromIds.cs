/*
 * Converts a named grid of generator terrain ids into TerrainType ids through the terrain mapper.
 * It then creates the city map from that grid and the named MapGenParams, attaches the islands map
 * when one is configured, and sets the raid plan from the params' raidDefs. The new MapInstance is
 * stored under the configured result name for later steps.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
namespace RalsaNo
{
	public class MapGenTerrainsFromIds: TileMapGenStep
	{
		protected RandomGenerator random;
		protected string terrainIdsName;
		protected string resultName;
		protected string islandsMapName;
		protected string paramsName;

		public MapGenTerrainsFromIds(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
		{
			terrainIdsName = config.GetValue<string>("terrain-ids");
			resultName = config.GetValue<string>("result");
			islandsMapName = config.GetValueOrDefault<string>("islandsmap");
			paramsName = config.GetValue<string>("paramsname");

		}

		public override void PerformStep()
		{
			var terrains = new int[gen.size.x, gen.size.y];
			var terrainIds = gen.GetData<int[,]>(terrainIdsName);
			var idMap = new Dictionary<int, int>();
			// Inverts the mapper: a mapping from key K to value 3 gives idMap[3] = Id of the
			// TerrainType with key K.
			foreach(var pair in GetTerrainMapper().GetAllMappings())
			{
				idMap[pair.Value] = gen.TypesManager.GetByKey<TerrainType>(pair.Key).Id;
			}

			for(int x = 0; x < gen.size.x; ++x)
			{
				for(int y = 0; y < gen.size.y; ++y)
				{
					// A grid id with no mapping makes the Dictionary indexer throw
					// KeyNotFoundException.
					terrains[x, y] = idMap[terrainIds[x,y]];
				}
			}

			var genParams = gen.GetData<MapGenParams>(paramsName);
			var mapInstance = SystemsManager.Instance.MapManager.CreateCityMap(gen.size, terrains, genParams);

			// Only done when "islandsmap" is configured.
			if(islandsMapName != null)
			{
				mapInstance.SetIslandsMap(gen.GetData<IslandsMap.State>(islandsMapName));
			}

			mapInstance.SetRaidPlan(genParams.raidDefs);

			gen.SetData(resultName, mapInstance);

		}
	}
}
