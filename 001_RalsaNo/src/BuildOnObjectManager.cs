/*
 * Keeps, for each map object type that some construction must be built on, the set of grid tiles
 * currently covered by objects of that type. The constructor collects those types from all
 * construction types, subscribes to object add and remove events, and seeds the sets from existing
 * objects if the map has finished caching. After that the event handlers keep the sets current,
 * and DoesTileHaveObj answers placement queries.
 */
using Infrastructure;
using RalsaNo.State;
using System.Collections.Generic;

namespace RalsaNo
{
    public class BuildOnObjectManager
    {
        private MapInstance map;
        /// <summary>
        /// Keys are exactly the monitored types, each given an empty set in the constructor.
        /// </summary>
        private Dictionary<MapObjectType, HashSet<GridPosition>> buildLimitsObjToPos = new Dictionary<MapObjectType, HashSet<GridPosition>>();
        private HashSet<MapObjectType> typesToMonitor = new HashSet<MapObjectType>();

        public BuildOnObjectManager(MapInstance map)
        {
            this.map = map;

            foreach (ConstructionType type in TypesManager.Instance.GetAllEntities<ConstructionType>())
            {
                foreach (ConstructionComponentBuildOnObject cmp in type.TypeComponents.GetComponentsOfType<ConstructionComponentBuildOnObject>())
                {
                    typesToMonitor.Add(cmp.RequiredObj);
                    buildLimitsObjToPos[cmp.RequiredObj] = new HashSet<GridPosition>();
                }
            }

            map.ObjectsManager.onObjectAdded += ObjectAdded;
            map.ObjectsManager.onObjectRemoved += ObjectRemoved;
            if (map.IsFinishedCaching)
            {
                foreach (MapObject obj in map.MapObjects)
                {
                    ObjectAdded(obj);
                }
            }
        }

        /// <summary>
        /// The type must be one of the monitored types; for any other type the dictionary indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public bool DoesTileHaveObj(MapObjectType type, GridPosition tile)
        {
            return buildLimitsObjToPos[type].Contains(tile);
        }

        private void ObjectAdded(MapObject obj)
        {
            if (typesToMonitor.Contains(obj.Type))
            {
                HashSet<GridPosition> set = buildLimitsObjToPos[obj.Type];
                // An object covering several tiles adds each of them; a 2x2 object adds four
                // positions.
                foreach(var pos in obj.Positions)
                {
                    set.Add(pos);
                }
            }
        }

        private void ObjectRemoved(MapObject obj)
        {
            if (typesToMonitor.Contains(obj.Type))
            {
                HashSet<GridPosition> set = buildLimitsObjToPos.GetOrAddNew(obj.Type);
                foreach (var pos in obj.Positions)
                {
                    set.Remove(pos);
                }
            }
        }

    }
}
