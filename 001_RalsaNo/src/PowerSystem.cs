/*
 * Works out which distributors of a power network are live and which map tiles they cover, then
 * marks power users connected or disconnected. Distributor components build a directed graph of
 * give/receive edges when they are added or removed, and any change sets a dirty flag. Simulate
 * then rebuilds everything in one pass: a shortest-path search from the start points picks one
 * parent per reachable distributor, paints covered tiles into a grid and records the
 * receiver-to-parent flow. Users are checked against that grid, and the flow is compared with the
 * previous one to raise connection events.
 */
namespace RalsaNo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;
    using UnityEngine;

    public class PowerSystem
    {
        /// <summary>
        /// Raised with (giver, receiver) when a receiver gets a new parent after a recompute; a
        /// receiver whose parent changes raises a removal before the addition.
        /// </summary>
        public event Action<MapObjectComponentPowerDist, MapObjectComponentPowerDist> onDistributorConnectionAdded;
        public event Action<MapObjectComponentPowerDist, MapObjectComponentPowerDist> onDistributorConnectionRemoved;

        /// <summary>
        /// Best known route into a distributor during the search: the parent it would draw power
        /// from and the cost of getting there.
        /// </summary>
        protected class ParentCandidate
        {
            public MapObjectComponentPowerDist parentNode;
            public DistanceCalc dist;

            /// <summary>
            /// Cost of a route: dist is the length of its last edge, totalDist the sum from the
            /// start point, hops the edge count. Only dist and totalDist take part in CompareTo.
            /// </summary>
            public class DistanceCalc : IComparable<DistanceCalc>
            {
                public float dist;
                public float totalDist;
                public int hops;
                public float totalNotIncludingDist;
                public DistanceCalc(float dist, float totalDist, int hops)
                {
                    this.dist = dist;
                    this.totalDist = totalDist;
                    this.hops = hops;
                    this.totalNotIncludingDist = totalDist - dist;
                }
                /// <summary>
                /// If both measures agree, or only one of them differs, that one decides. When they
                /// disagree, the measure with the larger relative gap wins.
                /// </summary>
                public int CompareTo(DistanceCalc other)
                {
                    var dCompare = dist.CompareTo(other.dist);
                    var tCompare = totalDist.CompareTo(other.totalDist);

                    if (dCompare == tCompare)
                    {
                        return dCompare;
                    }
                    if (dCompare == 0)
                    {
                        return tCompare;
                    }
                    if (tCompare == 0)
                    {
                        return dCompare;
                    }

                    // Ratio near 1 means the two edge lengths are close, near 0 means they are far
                    // apart.
                    var uselessDCalc = (Mathf.Min(this.dist, other.dist) / Mathf.Max(this.dist, other.dist));
                    // Totals are compared after taking away the smaller of the two route prefixes,
                    // so only the part that differs counts.
                    var totalMin = Mathf.Min(this.totalNotIncludingDist, other.totalNotIncludingDist);
                    var uselessTotalCalc = Mathf.Min(totalDist - totalMin, other.totalDist - totalMin) / Mathf.Max(totalDist - totalMin, other.totalDist - totalMin);

                    // Example: A has dist 1 and total 10, B has dist 4 and total 8. Edge ratio is
                    // 1/4 = 0.25. Prefixes are 9 and 4, so totals minus 4 give 6 and 4, ratio
                    // 0.667. Since 0.25 < 0.667, A sorts first by its shorter edge.
                    if (uselessDCalc < uselessTotalCalc)
                    {
                        return dCompare;
                    }
                    return tCompare;
                }
            }
        }

        /// <summary>
        /// Keys are receivers and values are the distributor each one draws power from; start
        /// points have no entry.
        /// </summary>
        public IEnumerable<KeyValuePair<MapObjectComponentPowerDist, MapObjectComponentPowerDist>> PowerFlow => this.powerFlow;

        protected HashSet<MapObjectComponentPowerDist> powerDistributors = new HashSet<MapObjectComponentPowerDist>();
        protected HashSet<MapObject> powerDistributorObjects = new HashSet<MapObject>();
        protected HashSet<MapObjectComponentPowerDist> activeDistributors = new HashSet<MapObjectComponentPowerDist>();
        protected HashSet<MapObjectComponentPowerDist> startPoints = new HashSet<MapObjectComponentPowerDist>();
        /// <summary>
        /// Directed edges of the network in both directions, each storing the edge distance. They
        /// are kept in step so that either side can be removed without a full scan.
        /// </summary>
        protected Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, float>> giverToReceivers = new Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, float>>();
        protected Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, float>> receiverToGivers = new Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, float>>();
        protected Dictionary<MapObjectComponentPowerDist, MapObjectComponentPowerDist> powerFlow = new Dictionary<MapObjectComponentPowerDist, MapObjectComponentPowerDist>();
        protected HashSet<MapObjectComponentNeedsPower> powerUsers = new HashSet<MapObjectComponentNeedsPower>();
        protected DisabledObjectsSystem disableSystem;
        protected bool dirty;
        protected DisablingComponentHolder disabledComponents = new DisablingComponentHolder();
        protected WarningComponentHolder<MapObjectComponentNeedsPower> warningComponents = new WarningComponentHolder<MapObjectComponentNeedsPower>();
        /// <summary>
        /// One flag per map tile, true when some active distributor covers it; rebuilt from scratch
        /// on every recompute.
        /// </summary>
        protected bool[,] connectedTiles;

        /// <summary>
        /// Both enable and disable events feed the same handler, because either one can change
        /// which distributors may pass power on.
        /// </summary>
        public PowerSystem(MapInstance map)
        {
            this.disableSystem = map.DisableSystem;
            this.dirty = true;
            this.disableSystem.onObjectDisabled += this.ObjectStatusChanged;
            this.disableSystem.onObjectEnabled += this.ObjectStatusChanged;

            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentPowerDist>(this.AddDistributorComponent, this.RemoveDistributorComponent);
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentNeedsPower>(this.AddPowerUser, this.RemovePowerUser);

            this.connectedTiles = new bool[map.Size.x, map.Size.y];
        }

        /// <summary>
        /// Edges to every existing distributor are built at once, but coverage and user status wait
        /// for the next Simulate.
        /// </summary>
        public void AddDistributorComponent(MapObjectComponentPowerDist component)
        {
            this.powerDistributors.Add(component);
            this.powerDistributorObjects.Add(component.MapObject);
            if (component.IsStartPoint)
            {
                this.startPoints.Add(component);
            }
            this.AddConnections(component);

            this.dirty = true;
        }

        public void RemoveDistributorComponent(MapObjectComponentPowerDist component)
        {
            this.powerDistributors.Remove(component);
            this.powerDistributorObjects.Remove(component.MapObject);
            this.startPoints.Remove(component);
            this.RemoveConnections(component);

            this.dirty = true;
        }

        /// <summary>
        /// While dirty, the tile grid is stale, so the status check is left to the coming
        /// recompute, which visits every user.
        /// </summary>
        public void AddPowerUser(MapObjectComponentNeedsPower component)
        {
            this.powerUsers.Add(component);
            if (!this.dirty)
            {
                this.SetConnectionStatus(component, this.IsConnected(component.MapObject));
            }
        }

        public void RemovePowerUser(MapObjectComponentNeedsPower component)
        {
            this.powerUsers.Remove(component);
            this.disabledComponents.RemoveDisabled(component.MapObject);
        }

        /// <summary>
        /// Recomputes at most once per call and only after a change, however many changes piled up
        /// since the last one.
        /// </summary>
        public void Simulate(float deltaTime)
        {
            if (this.dirty)
            {
                this.CalculateConnected();
                this.dirty = false;
            }
        }

        public bool IsConnected(MapObject obj)
        {
            return this.IsConnected(obj.PositionCalculator);
        }

        /// <summary>
        /// Every tile of the object must be covered; an object with no grid positions counts as
        /// connected.
        /// </summary>
        public bool IsConnected(MapObjectPositionCalc calc)
        {
            foreach (var pos in calc.gridPositions)
            {
                if (!this.IsConnected(pos))
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsConnected(GridPosition pos)
        {

            return this.connectedTiles[pos.x, pos.y];
        }

        /// <summary>
        /// Only distributors alter the network, so status changes of other objects are ignored.
        /// </summary>
        protected virtual void ObjectStatusChanged(MapObject obj)
        {
            if (this.powerDistributorObjects.Contains(obj))
            {
                this.dirty = true;
            }
        }

        /// <summary>
        /// An edge from node to component exists only when every tile of component lies within
        /// node's range, and the reverse edge is tested separately. Edges are therefore one-way
        /// when ranges differ.
        /// </summary>
        protected virtual void AddConnections(MapObjectComponentPowerDist component)
        {
            foreach (var node in this.powerDistributors)
            {
                if (node == component)
                {
                    continue;
                }

                var distance = component.MapObject.GetDistanceMultiplied(node.MapObject);

                var conFlag1 = true;
                foreach (var pos in component.MapObject.Positions)
                {
                    if (!IsInRangeOfDist(pos.x, pos.y, node))
                    {
                        conFlag1 = false;
                        break;
                    }
                }
                if (conFlag1)
                {
                    this.AddConnection(node, component, distance);
                }

                var conFlag2 = true;
                foreach (var pos in node.MapObject.Positions)
                {
                    if (!IsInRangeOfDist(pos.x, pos.y, component))
                    {
                        conFlag2 = false;
                        break;
                    }
                }
                if (conFlag2)
                {
                    this.AddConnection(component, node, distance);
                }
            }
        }

        /// <summary>
        /// Each side of a stored edge is removed from the opposite map, and inner maps left empty
        /// are dropped so ContainsKey stays meaningful.
        /// </summary>
        protected virtual void RemoveConnections(MapObjectComponentPowerDist component)
        {
            if (this.giverToReceivers.ContainsKey(component))
            {
                foreach (var receiver in this.giverToReceivers[component].Keys)
                {
                    this.receiverToGivers[receiver].Remove(component);
                    if (this.receiverToGivers[receiver].Count == 0)
                    {
                        this.receiverToGivers.Remove(receiver);
                    }
                }

                this.giverToReceivers.Remove(component);
            }

            if (this.receiverToGivers.ContainsKey(component))
            {
                foreach (var giver in this.receiverToGivers[component].Keys)
                {
                    this.giverToReceivers[giver].Remove(component);
                    if (this.giverToReceivers[giver].Count == 0)
                    {
                        this.giverToReceivers.Remove(giver);
                    }
                }

                this.receiverToGivers.Remove(component);
            }
        }

        protected virtual void AddConnection(MapObjectComponentPowerDist giver, MapObjectComponentPowerDist receiver, float distance)
        {
            this.giverToReceivers.GetOrAddFunc(giver, () => new Dictionary<MapObjectComponentPowerDist, float>())[receiver] = distance;
            this.receiverToGivers.GetOrAddFunc(receiver, () => new Dictionary<MapObjectComponentPowerDist, float>())[giver] = distance;
        }

        /// <summary>
        /// Only the footprint grown by the rounded-up range is scanned, clamped to the map.
        /// Example: corners (5,5) and (6,6) with range 2.5 give extension 3, so x and y run 2..9.
        /// </summary>
        protected void SetConnectedTiles(MapObjectComponentPowerDist node)
        {
            var smallerPos = node.MapObject.PositionCalculator.botLeft;
            var biggerPos = node.MapObject.PositionCalculator.topRight;

            var extendCeil = Mathf.CeilToInt(node.Range);


            var startX = Mathf.Max(0, smallerPos.x - extendCeil);
            var startY = Mathf.Max(0, smallerPos.y - extendCeil);
            var endX = Mathf.Min(node.Map.Size.x - 1, biggerPos.x + extendCeil);
            var endY = Mathf.Min(node.Map.Size.y - 1, biggerPos.y + extendCeil);

            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    // OR keeps coverage from distributors painted earlier in the same pass.
                    this.connectedTiles[x, y] |= this.IsInRangeOfDist(x, y, node);
                }
            }
        }

        protected bool IsInRangeOfDist(int x, int y, MapObjectComponentPowerDist node)
        {
            var pos = node.MapObject.CenterPosition;

            // Uses the tile centre and squared distances, so no square root is needed.
            return MapUtils.GetDistanceSquared(x + 0.5f, y + 0.5f, pos.x, pos.y) <= node.Range * node.Range;
        }

        /// <summary>
        /// Dijkstra-style search: start points begin at zero cost and each extracted distributor is
        /// final, so it becomes active, paints its tiles and records its parent. Neighbours
        /// reachable over outgoing edges are then offered routes through it.
        /// </summary>
        protected virtual void CalculateConnected()
        {
            this.activeDistributors.Clear();
            // Coverage is accumulated with OR, so the grid must be cleared before painting.
            Array.Clear(this.connectedTiles, 0, this.connectedTiles.Length);
            var newFlow = new Dictionary<MapObjectComponentPowerDist, MapObjectComponentPowerDist>();
            var parentDist = new Dictionary<MapObjectComponentPowerDist, ParentCandidate>();

            // Sized to the distributor count, since each distributor enters the heap at most once.
            var processingQueue = new MinHeap<MapObjectComponentPowerDist, ParentCandidate.DistanceCalc>(this.powerDistributors.Count);
            var visited = new HashSet<MapObjectComponentPowerDist>();

            foreach (var startNode in this.startPoints)
            {
                if (this.IsNodeActive(startNode, visited))
                {
                    var dist = new ParentCandidate.DistanceCalc(0, 0, 0);
                    processingQueue.Insert(startNode, dist);

                    parentDist[startNode] = new ParentCandidate()
                    {
                        dist = dist,
                    };
                }
            }

            while (processingQueue.Count > 0)
            {
                var node = processingQueue.ExtractMin().Key;
                var dist = parentDist[node];
                var m_dist = dist.dist;

                visited.Add(node);
                this.activeDistributors.Add(node);
                this.SetConnectedTiles(node);

                if (dist.parentNode != null)
                {
                    newFlow[node] = dist.parentNode;
                }

                if (this.giverToReceivers.ContainsKey(node))
                {
                    foreach (var reciver in this.giverToReceivers[node])
                    {
                        if (this.IsNodeActive(reciver.Key, visited))
                        {
                            // Edge length becomes dist, and the parent's totalDist plus the edge
                            // becomes the new total.
                            var newDist = new ParentCandidate.DistanceCalc(reciver.Value, reciver.Value + m_dist.totalDist, m_dist.hops + 1);
                            var oldDist = parentDist.GetOrDefault(reciver.Key);

                            if (oldDist != null)
                            {
                                // A cheaper route by CompareTo replaces the parent and lowers the
                                // receiver's heap key.
                                if (newDist.CompareTo(oldDist.dist) < 0)
                                {
                                    processingQueue.Update(reciver.Key, newDist);
                                    oldDist.parentNode = node;
                                    oldDist.dist = newDist;
                                }
                            }
                            else
                            {
                                processingQueue.Insert(reciver.Key, newDist);
                                parentDist[reciver.Key] = new ParentCandidate()
                                {
                                    parentNode = node,
                                    dist = newDist,
                                };
                            }
                        }
                    }
                }
            }

            // Every user is checked only after all tiles are painted, since one user may rely on
            // coverage from several distributors.
            foreach (var user in this.powerUsers)
            {
                var status = this.IsConnected(user.MapObject);
                this.SetConnectionStatus(user, status);
            }

            // Old edges missing from the new flow, or pointing to a different parent, are reported
            // as removed before new ones are reported as added.
            foreach (var oldConnection in this.powerFlow)
            {
                if (!newFlow.ContainsKey(oldConnection.Key) || newFlow[oldConnection.Key] != oldConnection.Value)
                {
                    this.DispatchConnectionRemoved(oldConnection.Value, oldConnection.Key);
                }
            }

            foreach (var newConnection in newFlow)
            {
                if (!this.powerFlow.ContainsKey(newConnection.Key) || this.powerFlow[newConnection.Key] != newConnection.Value)
                {
                    this.DispatchConnectionAdded(newConnection.Value, newConnection.Key);
                }
            }

            this.powerFlow = newFlow;
        }

        /// <summary>
        /// A disabled distributor still passes power when the only thing disabling it is this
        /// system's own no-power marker. Without that exception, a distributor cut off once could
        /// never be reconnected. Visited nodes are excluded so a finished node is never queued
        /// again.
        /// </summary>
        protected bool IsNodeActive(MapObjectComponentPowerDist node, HashSet<MapObjectComponentPowerDist> visited)
        {
            if (!this.disableSystem.IsObjectEnabled(node.MapObject) && !this.disableSystem.GetDisablingComponents(node.MapObject).Where(x => x != this.disabledComponents.GetDisablingComponent(node.MapObject)).IsEmpty())
            {
                return false;
            }

            if (visited.Contains(node))
            {
                return false;
            }

            return true;
        }

        protected void DispatchConnectionAdded(MapObjectComponentPowerDist giver, MapObjectComponentPowerDist receiver)
        {
            this.onDistributorConnectionAdded?.Invoke(giver, receiver);
        }

        protected void DispatchConnectionRemoved(MapObjectComponentPowerDist giver, MapObjectComponentPowerDist receiver)
        {
            this.onDistributorConnectionRemoved?.Invoke(giver, receiver);
        }

        /// <summary>
        /// Disconnection adds this system's disabling marker and a warning; reconnection clears
        /// both.
        /// </summary>
        protected void SetConnectionStatus(MapObjectComponentNeedsPower comp, bool status)
        {
            comp.SetConnectedToPower(status);

            if (status)
            {
                this.disabledComponents.RemoveDisabled(comp.MapObject);
                this.warningComponents.RemoveWarning(comp.MapObject, comp);
            }
            else
            {
                this.disabledComponents.AddDisabled(comp.MapObject);
                // The warning is added only when none exists yet, so repeated recomputes do not
                // stack it.
                if (this.warningComponents.GetWarningComponent(comp.MapObject, comp) == null)
                {
                    this.warningComponents.AddWarning(comp.MapObject, comp, new MapObjectWarningData("powermissing", "warningicon_warning", () => "Disconnected from Power Network\n\nBuilding has been disconnected from power network. Build tesla towers so that the building can receive power."));
                }
            }
        }
    }
}
