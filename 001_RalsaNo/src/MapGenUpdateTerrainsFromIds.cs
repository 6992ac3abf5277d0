/*
 * Rebuilds the terrain grid from named generator terrain ids, using the same mapper inversion as
 * MapGenTerrainsFromIds. Instead of creating a map, it updates the MapInstance stored under the
 * "result" name. It attaches the islands map first when configured, then replaces the terrains,
 * then sets the raid plan from the named MapGenParams.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
namespace RalsaNo
{
	public class MapGenUpdateTerrainsFromIds: TileMapGenStep
	{
		protected RandomGenerator random;
		protected string terrainIdsName;
		protected string mapName;
		protected string islandsMapName;
		protected string paramsName;

		public MapGenUpdateTerrainsFromIds(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
		{
			terrainIdsName = config.GetValue<string>("terrain-ids");
			mapName = config.GetValue<string>("result");
			islandsMapName = config.GetValueOrDefault<string>("islandsmap");
			paramsName = config.GetValue<string>("paramsname");

		}

		public override void PerformStep()
		{
			var terrains = new int[gen.size.x, gen.size.y];
			var terrainIds = gen.GetData<int[,]>(terrainIdsName);
			var idMap = new Dictionary<int, int>();
			// Maps each mapper value to the Id of the TerrainType named by its key.
			foreach(var pair in GetTerrainMapper().GetAllMappings())
			{
				idMap[pair.Value] = gen.TypesManager.GetByKey<TerrainType>(pair.Key).Id;
			}

			for(int x = 0; x < gen.size.x; ++x)
			{
				for(int y = 0; y < gen.size.y; ++y)
				{
					// An unmapped id throws KeyNotFoundException here, before the map is changed.
					terrains[x, y] = idMap[terrainIds[x,y]];
				}
			}

			var mapInstance = gen.GetData<MapInstance>(mapName);
			if(islandsMapName != null)
			{
				mapInstance.SetIslandsMap(gen.GetData<IslandsMap.State>(islandsMapName));
			}
			
			mapInstance.SetTerrains(terrains);

			var genParams = gen.GetData<MapGenParams>(paramsName);
			mapInstance.SetRaidPlan(genParams.raidDefs);

		}
	}
}
