/*
 * Shows a direction marker for each destination of every transport component on the map, halfway
 * between the node and that destination. Components reach RoadAdded and RoadRemoved through a
 * DelayedAddRegister, which receives both existing components and later add and remove events.
 * Simulate calls the register's CallHandlers on each tick. Markers are kept per source node and
 * per destination, and all of a node's markers are rebuilt when its component reports new
 * destinations.
 */
namespace RalsaNo
{
    using System.Collections.Generic;
    using Infrastructure;
    using UnityEngine;

    public class RoadDirectionsDisplayManager : MonoBehaviour
    {
        private Transform parent;

        private DelayedAddRegister<MapObjectComponentTransport> roadAdder;
        
        private MapInstance map;

        private FloorHeightManager heightManager;

        private PrefabDisplayManager prefabDisplayer;

        private string roadDirectionMarkerPrefab;

        /// <summary>
        /// Maps each source node to its own map from destination to marker, one inner map per
        /// transport node.
        /// </summary>
        private Dictionary<GridPosition, Dictionary<GridPosition, IDisplayInstance>> displayedObjects =
            new Dictionary<GridPosition, Dictionary<GridPosition, IDisplayInstance>>();

        /// <summary>
        /// Creates a new GameObject that carries the manager and parents it. It is then initialized
        /// with its own transform as parent and the map's floor height manager.
        /// </summary>
        public static RoadDirectionsDisplayManager Create(Transform parent, MapInstance map, PrefabDisplayManager prefabDisplayer)
        {
            GameObject managerObj = new GameObject("RoadDirectionsDisplayManager");
            RoadDirectionsDisplayManager createdObj = managerObj.AddComponent<RoadDirectionsDisplayManager>();
            createdObj.transform.SetParent(parent);
            createdObj.Initialize(createdObj.transform, map, map.FloorHeightManager, prefabDisplayer);
            return createdObj;
        }

        public void Initialize(Transform parent, MapInstance map, FloorHeightManager heightManager, PrefabDisplayManager prefabDisplayer)
        {
            this.parent = parent;
            this.map = map;
            this.heightManager = heightManager;
            this.prefabDisplayer = prefabDisplayer;

            this.roadDirectionMarkerPrefab = "Markers/RoadDirectionMarkerPrefab";

            this.roadAdder = new DelayedAddRegister<MapObjectComponentTransport>(
                this.RoadAdded, this.RoadRemoved);

            // Components already on the map are fed in before the handler is registered, so
            // present and later roads go through the same register.
            foreach (MapObjectComponentTransport component in 
                map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentTransport>())
            {
                this.roadAdder.ObjectAdded(component);
            }

            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentTransport>(this.roadAdder.ObjectAdded,
                this.roadAdder.ObjectRemoved);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            this.roadAdder.CallHandlers();
        }

        private void OnDestroy()
        {
        }

        private void RoadAdded(MapObjectComponentTransport component)
        {
            this.AddRoadDirections(component);
            // Subscribing keeps the markers in step with destination changes. RoadRemoved
            // unsubscribes, so removed roads stop refreshing.
            component.onDestinationsChanged += this.DestinationsChanged;
        }

        private void RoadRemoved(MapObjectComponentTransport component)
        {
            this.RemoveRoadDirections(component);
            component.onDestinationsChanged -= this.DestinationsChanged;
        }

        /// <summary>
        /// Clearing first makes this a full rebuild, which lets it double as the refresh when
        /// destinations change.
        /// </summary>
        protected void AddRoadDirections(MapObjectComponentTransport component)
        {
            // Delete current displayed, if any.
            this.RemoveRoadDirections(component);

            var source = component.NodePosition;
            var dirDict = new Dictionary<GridPosition, IDisplayInstance>();
            // Stored before the loop; the inner map is then filled in place.
            this.displayedObjects[source] = dirDict;
            foreach (GridPosition dest in component.GetDestinations())
            {
                dirDict[dest] = this.CreateConnectionObj(source, dest, (component.MapEntity.PrefabPosition.y +
                    this.map.FloorHeightManager.GetHeight(source)));
            }
        }

        protected void RemoveRoadDirections(MapObjectComponentTransport component)
        {
            var source = component.NodePosition;
            // Does nothing when no markers exist for that node.
            if (this.displayedObjects.ContainsKey(source))
            {
                foreach (IDisplayInstance roadDir in this.displayedObjects[source].Values)
                {
                    this.prefabDisplayer.RemoveDisplay(roadDir);
                }
                this.displayedObjects.Remove(source);
            }
        }

        protected void DestinationsChanged(MapObjectComponentTransport component)
        {
            this.AddRoadDirections(component);
        }

        /// <summary>
        /// Places the marker at the midpoint between the two tile centers and turns it to look
        /// toward the destination. For example, centers A and A+(1,0) give direction (1,0) and a
        /// position half a unit from A. The height is the source floor height plus a fixed marker
        /// offset.
        /// </summary>
        private IDisplayInstance CreateConnectionObj(GridPosition source, GridPosition dest, float objHeight)
        {
            WorldPosition sourcePos = source.ToWorldCenter();
            var dirVector = dest.ToWorldCenter() - sourcePos;
            var positionVector = new WorldPosition(dirVector.x / 2, dirVector.y / 2);

            var worldPos = (sourcePos + positionVector).ToVector3(this.heightManager.GetHeight(source) + NumericConstants.TempRoadDirectionMarkerHeight);
            PrefabDisplayContainer dirInstance = new
                PrefabDisplayContainer(this.roadDirectionMarkerPrefab, worldPos, Quaternion.LookRotation(dirVector.ToVector3(0)).eulerAngles, $"RoadDirection {(string)source}-{worldPos}");
            // Added under this manager's transform.
            this.prefabDisplayer.AddDisplay(dirInstance, this.transform);
            return dirInstance;
        }
    }
}
