/*
 * Keeps track of which grid tiles hold wall components and which of their four orthogonal
 * neighbours each one connects to. Wall adds and removes are queued by a delayed register and only
 * applied when Simulate runs. Every change to a tile's connections raises onConnectionChanged for
 * both tiles involved, and taking a tile out raises onConnectionRemoved. WarningComponentHolder
 * maps each object and key to at most one attached warning component.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class WallsConnectionManager : IConnectionManager
    {
        protected MapInstance map;
        /// <summary>
        /// This maps each occupied tile to its wall component. Multi-tile walls appear once per
        /// tile.
        /// </summary>
        protected Dictionary<GridPosition, MapObjectComponentWall> connectedComponents;
        /// <summary>
        /// This stores each tile's set of connected directions. The connections are kept symmetric,
        /// so a bit on one tile has the opposite bit on its neighbour.
        /// </summary>
        protected Dictionary<GridPosition, ConnectionDirections> connections;
        public event System.Action<GridPosition, ConnectionDirections> onConnectionChanged;
        public event System.Action<GridPosition> onConnectionRemoved;
        protected DelayedAddRegister<MapObjectComponentWall> wallsAdder;

        public WallsConnectionManager(MapInstance map)
        {
            connectedComponents = new Dictionary<GridPosition, MapObjectComponentWall>();
            connections = new Dictionary<GridPosition, ConnectionDirections>();
            this.map = map;
            // Walls are not added or removed the moment the map reports them. The changes wait
            // until the next Simulate call.
            wallsAdder = new DelayedAddRegister<MapObjectComponentWall>(AddConnectedComponent,
                RemoveConnectedComponent);
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentWall>(wallsAdder.ObjectAdded,
                wallsAdder.ObjectRemoved);
        }

        public void AddConnectedComponent(MapObjectComponentWall comp)
        {
            AddNode(comp);
        }

        public void RemoveConnectedComponent(MapObjectComponentWall comp)
        {
            RemoveNode(comp);
        }

        public void Simulate(float deltaTime)
        {
            wallsAdder.CallHandlers();
        }

        public IEnumerable<GridPosition> GetAllConnectedPositions()
        {
            return connections.Keys;
        }

        public ConnectionDirections GetConnectedDirections(GridPosition comp)
        {
            // Tiles without connections give the default, empty value.
            return connections.GetOrDefaultFunc(comp, () => default);
        }

        protected void AddNode(MapObjectComponentWall component)
        {
            // The searcher only looks at orthogonal steps at distance 1, and it accepts only tiles
            // that already hold a wall.
            MapSearcher searcher = new MapSearcher(map.Size)
                .SetAllowDiagonal(false)
                .SetSearchDistance(1, 1)
                .SetValidFunc(
                    (x, y) =>
                    {
                        return connectedComponents.ContainsKey(new GridPosition(x, y));
                    });
            // Tiles are registered one at a time, so a wall's later tiles see its earlier ones and
            // connect inside the wall. For a wall on (0,0) and (1,0), the first tile finds no
            // neighbours, and the second finds (0,0) and links the two.
            foreach (var pos in component.MapObject.Positions)
            {
                if (connectedComponents.ContainsKey(pos))
                {
                    Debug.LogException(new LoggedException("Multiple connected objects on same tile are not supported"));
                    // The wall already on the tile is removed completely, with all its tiles,
                    // before the new one takes its place.
                    RemoveNode(connectedComponents[pos]);
                }

                searcher.IterateNeighbors(pos,
                    (neighbor) =>
                    {
                        AddConnection(pos, neighbor);
                    });
                connectedComponents[pos] = component;
            }
        }

        protected void RemoveNode(MapObjectComponentWall component)
        {
            foreach (GridPosition pos in component.MapObject.Positions)
            {
                ConnectionDirections directions = GetConnectedDirections(pos);
                // Each of the four direction bits that is set also clears the opposite bit on the
                // neighbouring tile.
                for (int i = 0; i < 4; ++i)
                {
                    if (directions.IsOn(i))
                    {
                        GridPosition np = Utils.GetPositionFromDirectionIndex(pos, i);
                        RemoveConnection(pos, np);
                    }
                }

                connectedComponents.Remove(pos);
                onConnectionRemoved?.Invoke(pos);
                // The entry is dropped after the loop, because RemoveConnection writes this tile's
                // value back. Listeners to onConnectionRemoved can still read the cleared entry
                // while they handle the event.
                connections.Remove(pos);
            }
        }

        protected void AddConnection(GridPosition source, GridPosition dest)
        {
            // A negative index means the tiles are not orthogonal neighbours. Nothing is changed
            // then, on either side.
            int sourceWay = Utils.GetConnectedDirectionFromPositions(source, dest);
            int destWay = Utils.GetConnectedDirectionFromPositions(dest, source);
            if ((sourceWay < 0)
                || (destWay < 0))
            {
                Debug.LogException(new LoggedException("Connection not adjacent: {0} and {1}", source, dest));
                return;
            }

            // The updated direction set is stored back for each end. Missing entries start from
            // the default.
            connections[source] = connections.GetOrDefault(source).Add(sourceWay);
            connections[dest] = connections.GetOrDefault(dest).Add(destWay);
            onConnectionChanged?.Invoke(source, connections[source]);
            onConnectionChanged?.Invoke(dest, connections[dest]);
        }

        protected void RemoveConnection(GridPosition source, GridPosition dest)
        {
            int sourceWay = Utils.GetConnectedDirectionFromPositions(source, dest);
            int destWay = Utils.GetConnectedDirectionFromPositions(dest, source);
            if ((sourceWay < 0) || (destWay < 0))
            {
                Debug.LogException(new LoggedException("Transport connection not adjacent: {0} and {1}", source, dest));
                return;
            }

            // Removal mirrors adding: both ends lose their bit, and both get a change event.
            connections[source] = connections.GetOrDefault(source).Remove(sourceWay);
            connections[dest] = connections.GetOrDefault(dest).Remove(destWay);
            onConnectionChanged?.Invoke(source, connections[source]);
            onConnectionChanged?.Invoke(dest, connections[dest]);
        }
    }

    public class WarningComponentHolder<T>
    {
        /// <summary>
        /// This maps each object and key to its warning component. An object's inner map is removed
        /// once it is empty.
        /// </summary>
        protected Dictionary<MapObject, Dictionary<T, MapObjectComponentWarning>> warningComponents =
            new Dictionary<MapObject, Dictionary<T, MapObjectComponentWarning>>();

        public void AddWarning(MapObject obj, T key, MapObjectWarningData warningData)
        {
            Dictionary<T, MapObjectComponentWarning> warnings = warningComponents.GetOrAddNew(obj);
            // Adding a warning is idempotent per key, so the same key never attaches a second
            // component to the object.
            if (!warnings.ContainsKey(key))
            {
                MapObjectComponentWarning warning = new MapObjectComponentWarning(obj, warningData);
                warnings[key] = warning;
                obj.AddStatelessComponent(warning);
            }
        }

        public void RemoveWarning(MapObject obj, T key)
        {
            Dictionary<T, MapObjectComponentWarning> warnings = warningComponents.GetOrDefault(obj);
            if (warnings == null)
            {
                return;
            }

            if (warnings.ContainsKey(key))
            {
                MapObjectComponentWarning warning = warnings[key];
                obj.RemoveComponent(warning);
                warnings.Remove(key);
            }

            // Dropping an empty map lets GetWarningComponent and GetWarningComponents return null
            // for the object again.
            if (warnings.Count == 0)
            {
                warningComponents.Remove(obj);
            }
        }

        public void RemoveAllWarnings(MapObject obj)
        {
            Dictionary<T, MapObjectComponentWarning> warnings = warningComponents.GetOrDefault(obj);
            if (warnings == null)
            {
                return;
            }

            // Every component is detached from the object before the whole entry is removed.
            foreach (var warn in warnings.Values)
            {
                obj.RemoveComponent(warn);
            }

            warningComponents.Remove(obj);
        }

        public Dictionary<T, MapObjectComponentWarning> GetWarningComponents(MapObject obj)
        {
            return warningComponents.GetOrDefault(obj);
        }

        public MapObjectComponentWarning GetWarningComponent(MapObject obj, T key)
        {
            Dictionary<T, MapObjectComponentWarning> warnings = warningComponents.GetOrDefault(obj);
            if (warnings == null)
            {
                return null;
            }

            return warnings.GetOrDefault(key);
        }
    }
}
