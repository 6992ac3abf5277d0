/*
 * A map generation step that scatters blocker objects on the named map. It builds a grid of
 * terrain ids, marks tiles that already hold objects, and passes the grid to a blocker generator
 * along with the blocker terrain id and distribution settings from config. Each placement the
 * generator returns has a size index from 0 to 3, a position and a rotation. A random object type
 * is picked from the list configured for that size. The public static `skip` flag turns the whole
 * step off.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RalsaNo
{
	public class MapGenBlockerObjects : TileMapGenStep
	{
		public static bool skip = false;
		protected string blockerTerrain;
		protected string mapName;
		protected MapObjectType[][] objectsPerSize;

		public MapGenBlockerObjects(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config) {
			blockerTerrain = config.GetValue<string>("blocker-terrain");
			mapName = config.GetValue<string>("mapname");
			// Four size classes are read from the config keys "objects.s0" to "objects.s3".
			objectsPerSize = new MapObjectType[4][];
			for (int i = 0; i < 4; i++) {
				var options = ConfigUtils.ParseSet(config, $"objects.s{i}");
				objectsPerSize[i] = new List<string>(options).ConvertAll(x => TypesManager.GetByKey<MapObjectType>(x)).ToArray();
			}
		}

		public override void PerformStep() {
			if (skip)
				return;
			MapInstance map = gen.GetData<MapInstance>(mapName);
			GridPosition size = map.Size;
			int[,] blockerMap = new int[size.x, size.y];
			for (int x = 0; x < size.x; x++) {
				for (int y = 0; y < size.y; y++) {
					// Each cell holds the terrain id of its tile, or -1 if the tile already has
					// any map object.
					blockerMap[x, y] = map.GetTerrainIntile(x, y).Id;
					if (!map.ObjectsManager.GetObjectsInTile(new GridPosition(x,y)).IsEmpty())
						blockerMap[x, y] = -1;
				}
			}
			var distData = new BlockerGenerator.BlockerDistributionData() {
					largeDistributionData = new CenterDistributionGenerator.CenterDistributionData(config.GetChild("large-dist")),
					mediumDistributionAroundLarge = new BlockerGenerator.SurroundingDistributionData(config.GetChild("med-around-large")),
					smallDistributionAroundLarge = new BlockerGenerator.SurroundingDistributionData(config.GetChild("small-around-large")),

					mediumDistributionData = new CenterDistributionGenerator.CenterDistributionData(config.GetChild("med-dist")),
					smallDistributionAroundMedium = new BlockerGenerator.SurroundingDistributionData(config.GetChild("small-around-med")),

					mediumClusterData = new BlockerGenerator.ClusterDistributionData(config.GetChild("med-cluster")),
					smallClusterData = new BlockerGenerator.ClusterDistributionData(config.GetChild("small-cluster")),

					minSmallPerTileOnBorder = config.GetValue<int>("min-small-in-borders"),
					maxSmallPertileAroundBorder = config.GetValue<int>("max-small-in-borders"),
			};
			var generator = new BlockerGenerator(blockerMap, TypesManager.GetByKeyWithNull<TerrainType>(blockerTerrain).Id, distData);
			var objs = generator.GetBlockers();

			// The key of each result is the object's position. The value carries the size index
			// and the rotation.
			foreach (var obj in objs) {
				MapObjectType type = GetObjectOfSize(obj.Value.obj);
				map.AddMapObject(type.CreateObjectState(obj.Key, obj.Value.rotation));
			}
		}

		private MapObjectType GetObjectOfSize(int size) {
			// Unity's integer `Random.Range` excludes its upper bound. With 3 types configured for
			// a size, the index is 0, 1 or 2.
			return objectsPerSize[size][Random.Range(0, objectsPerSize[size].Length)];
		}
	}
}
