/*
 * Describes a floor on a map object. Its height comes from the component config, and its grid
 * positions are taken from the map object's positions when the component is created.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentFloor : MapObjectComponent
    {
        public float FloorHeight { get; protected set; }
        
        public IEnumerable<GridPosition> GridPositions { get; protected set; }

        private MapObjectComponentFloorState State => (MapObjectComponentFloorState)state;

        public MapObjectComponentFloor(MapObjectComponentFloorState state, MapObject obj)
            :base(state, obj)
        {
            FloorHeight = ComponentConfig.GetValue<float>(ConfigConstants.PropertyHeight);
            GridPositions = MapObject.Positions;
        }
    }
}
