using System;
using System.Collections.Generic;
using RalsaNo;

namespace Infrastructure
{
    /// <summary>
    /// Knows which tiles belong to the city: a tile is a city tile while it holds a city tile
    /// object (ConfigConstants.ObjectCityTile). The city tile objects are saved with the map, so
    /// the area comes back on load as they are cached.
    /// </summary>
    public class CityAreaManager
    {
        protected MapInstance map;
        protected MapObjectType cityTileType;
        /// <summary>
        /// Number of city tile objects per tile, so a tile stays city while any of them remains.
        /// </summary>
        protected int[,] cityTileCount;
        protected HashSet<GridPosition> cityTiles = new HashSet<GridPosition>();

        public IEnumerable<GridPosition> CityTiles => cityTiles;

        /// <summary>
        /// Raised with the tile and whether it is now a city tile, each time a tile joins or
        /// leaves the city.
        /// </summary>
        public event Action<GridPosition, bool> onCityTileChanged;

        public CityAreaManager(MapInstance map)
        {
            this.map = map;
            cityTileType = TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectCityTile);
            cityTileCount = new int[map.Size.x, map.Size.y];

            map.ObjectsManager.onObjectAdded += ObjectAdded;
            map.ObjectsManager.onObjectRemoved += ObjectRemoved;
        }

        public bool IsCityTile(GridPosition pos)
        {
            return IsCityTile(pos.x, pos.y);
        }

        /// <summary>
        /// Tiles outside the map are never city tiles.
        /// </summary>
        public bool IsCityTile(int x, int y)
        {
            return map.IsInBounds(x, y) && cityTileCount[x, y] > 0;
        }

        protected void ObjectAdded(MapObject obj)
        {
            if (obj.Type != cityTileType)
            {
                return;
            }

            foreach (var pos in obj.Positions)
            {
                if (++cityTileCount[pos.x, pos.y] == 1)
                {
                    cityTiles.Add(pos);
                    onCityTileChanged?.Invoke(pos, true);
                }
            }
        }

        protected void ObjectRemoved(MapObject obj)
        {
            if (obj.Type != cityTileType)
            {
                return;
            }

            foreach (var pos in obj.Positions)
            {
                if (--cityTileCount[pos.x, pos.y] == 0)
                {
                    cityTiles.Remove(pos);
                    onCityTileChanged?.Invoke(pos, false);
                }
            }
        }
    }
}
