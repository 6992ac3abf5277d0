/*
 * A map generation step that turns the central city quadrant and its surroundings into city
 * quadrants. It then places a configured list of starting objects relative to the center of that
 * quadrant. The constructor parses the target map name, the quadrant distance and steps, and each
 * object type with its grid offset. `PerformStep` runs against the map instance stored in the
 * generator under that name.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public class MapGenAddStartingCity : TileMapGenStep
	{
		protected RandomGenerator random;
		protected string mapName;
		protected int distance;
		protected int steps;
		protected List<Pair<MapObjectType, GridPosition>> objectSpawns;

		public MapGenAddStartingCity(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config) {
			mapName = config.GetValue<string>("mapname");
			distance = config.GetValue<int>("distance");
			steps = config.GetValue<int>("steps");
			objectSpawns = new List<Pair<MapObjectType, GridPosition>>();
			foreach (var child in config.GetChild("objects").GetChildEntities()) {
				var obj = TypesManager.GetByKey<MapObjectType>(child.GetValue<string>("object"));
				var pos = ConfigUtils.ParseConfigValue<GridPosition>(child, "position");
				objectSpawns.Add(new Pair<MapObjectType, GridPosition>(obj, pos));
			}
		}

		public override void PerformStep() {
			MapInstance map = gen.GetData<MapInstance>(mapName);
			CityQuadManager cityQuads = map.QuadManager;
			var centerQuad = NumericConstants.CityCenterQuad;

			// Every quadrant returned for the configured distance and steps around the fixed
			// center quadrant is added as a city quadrant.
			foreach (var quad in cityQuads.GetQuadsWithDistance(centerQuad.x, centerQuad.y, distance, steps)) {
				cityQuads.AddCityQuadrant(map, quad, false, false);
			}

			var center = cityQuads.GetQuadCenter(centerQuad.x, centerQuad.y);
			foreach (var spawn in objectSpawns) {
				var type = spawn.first;
				// Each object gets its own random rotation.
				int rot = RandomGenerator.StaticInt(0, 4);
				// Each object's configured grid offset is converted to world space and added to
				// the quadrant center. The position calculation then places the object according
				// to its size and rotation.
				var pos = new MapObjectPositionCalc(
						center + spawn.second.ToWorldPosition(),
						type.Size, rot, true
					);
				map.AddMapObject(type.CreateObjectState(pos.center, rot));
			}
		}
	}
}
