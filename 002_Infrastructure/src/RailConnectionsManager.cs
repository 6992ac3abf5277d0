using System;
using System.Collections.Generic;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Keeps, per tile, the mask of sides on which a rail (conveyor) link leaves or enters it, for
    /// the road display. Links are kept per position pair and recorded on both ends; every change
    /// raises onConnectionChanged with the tile's new mask.
    /// </summary>
    public class RailConnectionsManager : IConnectionManager
    {
        protected Dictionary<GridPosition, ConnectionDirections> connections = new Dictionary<GridPosition, ConnectionDirections>();

        public event Action<GridPosition, ConnectionDirections> onConnectionChanged;
        public event Action<GridPosition> onConnectionRemoved;

        public IEnumerable<GridPosition> GetAllConnectedPositions()
        {
            return connections.Keys;
        }

        public ConnectionDirections GetConnectedDirections(GridPosition pos)
        {
            return connections.GetValueOrDefault(pos);
        }

        /// <summary>
        /// Links two neighbouring tiles; tiles that are not side by side are logged and ignored.
        /// </summary>
        public void AddConnection(GridPosition source, GridPosition dest)
        {
            int sourceWay = Utils.GetConnectedDirectionFromPositions(source, dest);
            int destWay = Utils.GetConnectedDirectionFromPositions(dest, source);
            if (sourceWay < 0 || destWay < 0)
            {
                Debug.LogException(new LoggedException("Rail connection not adjacent: {0} and {1}", source, dest));
                return;
            }

            connections[source] = connections.GetValueOrDefault(source).Add(sourceWay);
            connections[dest] = connections.GetValueOrDefault(dest).Add(destWay);
            onConnectionChanged?.Invoke(source, connections[source]);
            onConnectionChanged?.Invoke(dest, connections[dest]);
        }

        public void RemoveConnection(GridPosition source, GridPosition dest)
        {
            int sourceWay = Utils.GetConnectedDirectionFromPositions(source, dest);
            int destWay = Utils.GetConnectedDirectionFromPositions(dest, source);
            if (sourceWay < 0 || destWay < 0)
            {
                Debug.LogException(new LoggedException("Rail connection not adjacent: {0} and {1}", source, dest));
                return;
            }

            connections[source] = connections.GetValueOrDefault(source).Remove(sourceWay);
            connections[dest] = connections.GetValueOrDefault(dest).Remove(destWay);
            onConnectionChanged?.Invoke(source, connections[source]);
            onConnectionChanged?.Invoke(dest, connections[dest]);
        }

        /// <summary>
        /// The last rail node on the tile is gone (its links were removed before): the tile is
        /// dropped, after onConnectionRemoved is raised.
        /// </summary>
        public void NodeRemoved(GridPosition pos)
        {
            onConnectionRemoved?.Invoke(pos);
            connections.Remove(pos);
        }
    }
}
