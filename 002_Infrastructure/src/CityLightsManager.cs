using System.Collections.Generic;
using System.Linq;
using RalsaNo;

namespace Infrastructure
{
    /// <summary>
    /// Keeps street light objects on the city area: every city tile on a lattice of
    /// "city.lights.spacing" tiles gets one object of type "city.lights.object". The lights are
    /// ordinary map objects and are saved with the map; tiles that join the city are lit on the
    /// next Simulate, not while objects are being added, so the object collections are never
    /// changed from inside their own events.
    /// </summary>
    public class CityLightsManager
    {
        /// <summary>
        /// Set by the quick map generation start to leave the city unlit.
        /// </summary>
        public static bool skip;

        protected MapInstance map;
        protected CityAreaManager cityArea;
        protected MapObjectType lightType;
        protected int spacing;
        protected HashSet<GridPosition> pendingTiles = new HashSet<GridPosition>();

        public CityLightsManager(MapInstance map, CityAreaManager cityArea)
        {
            this.map = map;
            this.cityArea = cityArea;
            lightType = GameConfig.Config.GetValue<MapObjectType>("city.lights.object");
            spacing = GameConfig.Config.GetValue<int>("city.lights.spacing");

            cityArea.onCityTileChanged += CityTileChanged;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (pendingTiles.Count == 0)
            {
                return;
            }

            var tiles = pendingTiles.ToArray();
            pendingTiles.Clear();
            if (skip)
            {
                return;
            }

            // Tiles that joined the city get a light on the lattice; tiles that left lose theirs.
            foreach (var tile in tiles)
            {
                var lights = map.ObjectsManager.GetObjectsInTile(tile).Where(x => x.Type == lightType).ToArray();
                if (!cityArea.IsCityTile(tile))
                {
                    // A tile that left the city loses its light.
                    foreach (var light in lights)
                    {
                        map.RemoveMapObject(light);
                    }
                }
                else if (IsLightTile(tile) && lights.Length == 0)
                {
                    map.AddMapObject(lightType.CreateObjectState(tile.ToWorldCenter(), 0));
                }
            }
        }

        /// <summary>
        /// Removes every light and places them again over the whole city area on the next
        /// Simulate.
        /// </summary>
        public void ResetLights()
        {
            foreach (var light in map.ObjectsManager.GetObjectsOfType(lightType).ToArray())
            {
                map.RemoveMapObject(light);
            }

            foreach (var tile in cityArea.CityTiles)
            {
                pendingTiles.Add(tile);
            }
        }

        protected void CityTileChanged(GridPosition tile, bool isCity)
        {
            pendingTiles.Add(tile);
        }

        protected bool IsLightTile(GridPosition tile)
        {
            return tile.x % spacing == 0 && tile.y % spacing == 0;
        }
    }
}
