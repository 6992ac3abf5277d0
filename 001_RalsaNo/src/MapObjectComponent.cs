using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    /// <summary>
    /// Base of the components of map objects (buildings, resources, rails...).
    /// </summary>
    public class MapObjectComponent : TypedMapEntityComponent, IMapObjectComponent
    {
        public MapObjectComponent ThisMapObject => this;
        public MapObject MapObject => (MapObject)entity;

        /// <summary>
        /// The state may be null for components that keep nothing in saves (warnings, disabled
        /// markers); those must not read ComponentConfig.
        /// </summary>
        public MapObjectComponent(MapObjectComponentState state, MapObject obj) : base(state, obj)
        {
        }

        /// <summary>
        /// Tiles from which items are delivered into this object: the tiles bordering its
        /// footprint on the four sides, inside the map.
        /// </summary>
        public IEnumerable<GridPosition> GetInputPositions()
        {
            return GetBorderPositions();
        }

        /// <summary>
        /// Tiles where items leave this object; the same border tiles as the inputs.
        /// </summary>
        public IEnumerable<GridPosition> GetOutputPositions()
        {
            return GetBorderPositions();
        }

        /// <summary>
        /// The tiles next to the footprint's sides (corners excluded, so each is reachable from the
        /// object in one straight step), bottom and top rows first, then the left and right
        /// columns.
        /// </summary>
        protected List<GridPosition> GetBorderPositions()
        {
            GridPosition botLeft = MapObject.BotLeft;
            GridPosition topRight = MapObject.TopRight;
            MapInstance map = MapObject.MapInstance;
            List<GridPosition> result = new List<GridPosition>();
            for (int x = botLeft.x; x <= topRight.x; x++)
            {
                AddIfInBounds(result, map, x, botLeft.y - 1);
                AddIfInBounds(result, map, x, topRight.y + 1);
            }
            for (int y = botLeft.y; y <= topRight.y; y++)
            {
                AddIfInBounds(result, map, botLeft.x - 1, y);
                AddIfInBounds(result, map, topRight.x + 1, y);
            }
            return result;
        }

        private static void AddIfInBounds(List<GridPosition> positions, MapInstance map, int x, int y)
        {
            if (map.IsInBounds(x, y))
            {
                positions.Add(new GridPosition(x, y));
            }
        }
    }
}
