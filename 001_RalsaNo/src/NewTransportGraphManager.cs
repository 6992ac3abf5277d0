/*
 * Maintains a directed graph of nodes that move items across the map, indexed both by node and by
 * grid position. Map components arrive through a deferred add/remove register whose handlers run
 * at the start of each Simulate, while input/output nodes are added and removed directly. Each
 * source node records the positions it sends to, so an edge is made whether the destination node
 * appears before or after the source. Every node-level edge is mirrored as a position-level
 * connection in RailConnectionsManager and, for belts, as a belt destination. Rail direction
 * changes are queued and applied in Simulate after the pending adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    //(updated for not only transport nodes. It's a general graph for moving items through the map, eg. robotArm)
    public class NewTransportGraphManager
    {
        private MapInstance map;
        
        //belt connection graph
        private Dictionary<IConveyorMoveNode, HashSet<IConveyorMoveNode>> graph;
        /// <summary>
        /// Mirror of graph keyed by destination. AddConnectionToGraph and RemoveConnectionFromGraph
        /// update both maps together, so each edge appears in exactly one set of each.
        /// </summary>
        private Dictionary<IConveyorMoveNode, HashSet<IConveyorMoveNode>> reverseGraph;
        /// <summary>
        /// A position can hold several nodes, e.g. a transport plus input/output nodes, so each
        /// entry is a set.
        /// </summary>
        private Dictionary<GridPosition, HashSet<IConveyorMoveNode>> posToNodes;
        private HashSet<IConveyorMoveNode> allNodes;

        public IEnumerable<IConveyorMoveNode> AllNodes => allNodes;
        
        //destinations helpers
        private Dictionary<GridPosition, HashSet<IConveyorMoveNode>> destinationPosToSrcNodes;
        /// <summary>
        /// Inverse of destinationPosToSrcNodes. It keeps every position a source wants to send to,
        /// even where no node exists yet, so AddWaitingConnectionsToNode can link nodes placed
        /// later. It also lets RemoveAwaitingDestination find all of a node's entries.
        /// </summary>
        private Dictionary<IConveyorMoveNode, HashSet<GridPosition>> srcNodeToDestinationPos;
        /// <summary>
        /// Input nodes indexed by their own position; AddWaitingConnectionsToNode uses this index
        /// to connect a newly placed node at that position as their source.
        /// </summary>
        private Dictionary<GridPosition, HashSet<InputGraphNode>> inputs;

        /// <summary>
        /// Object manager notifications for IConveyorMoveNode components pass through this
        /// register, and AddTransportComponent/RemoveTransportComponent are the handlers it was
        /// given.
        /// </summary>
        private DelayedAddRegister<IConveyorMoveNode> nodesAdder;
        
        //rail connections
        public RailConnectionsManager RailConnectionsManager { get; protected set; }
        /// <summary>
        /// Pending source/destination position pairs from ChangeRailDirection, applied in order by
        /// Simulate and then cleared.
        /// </summary>
        private List<KeyValuePair<GridPosition, GridPosition>> changedRailDirections;
        /// <summary>
        /// Raised at the end of RemoveNodeFromGraph, after the node's edges and index entries are
        /// gone. It is not raised when the removed node was never indexed.
        /// </summary>
        public event Action<IConveyorMoveNode> onNodeRemoved;
        


        public NewTransportGraphManager(MapInstance map)
        {
            changedRailDirections = new List<KeyValuePair<GridPosition, GridPosition>>();
            
            this.map = map;
            //belt connection graph
            graph = new Dictionary<IConveyorMoveNode, HashSet<IConveyorMoveNode>>();
            reverseGraph = new Dictionary<IConveyorMoveNode, HashSet<IConveyorMoveNode>>();
            posToNodes = new Dictionary<GridPosition, HashSet<IConveyorMoveNode>>();
            destinationPosToSrcNodes = new Dictionary<GridPosition, HashSet<IConveyorMoveNode>>();
            srcNodeToDestinationPos = new Dictionary<IConveyorMoveNode, HashSet<GridPosition>>();
            inputs = new Dictionary<GridPosition, HashSet<InputGraphNode>>();
            allNodes = new HashSet<IConveyorMoveNode>();
            
            this.RailConnectionsManager = new RailConnectionsManager();

            nodesAdder = new DelayedAddRegister<IConveyorMoveNode>(this.AddTransportComponent, this.RemoveTransportComponent);
            map.ObjectsManager.RegisterComponentHandler<IConveyorMoveNode>(nodesAdder.ObjectAdded, nodesAdder.ObjectRemoved);
        }

        /// <summary>
        /// Pending component adds/removes are flushed first, so rail direction changes queued in
        /// the same tick see the nodes placed in that tick.
        /// </summary>
        public void Simulate(float deltaTime)
        {
            nodesAdder.CallHandlers();

            foreach (var pair in changedRailDirections)
            {
                AddRailDirectionInternal(pair.Key, pair.Value);
            }
            changedRailDirections.Clear();
        }
        
        public bool DoesPosHaveTransportNode(GridPosition pos)
        {
            // An entry may exist with no nodes left in it; only a non-empty set counts as a node.
            return posToNodes.ContainsKey(pos) && posToNodes[pos].Count > 0;
        }
        
        //UWAGA! nie zwraca pozycji do ktorej node jest przypisany, zwraca tylko graph!

        public IEnumerable<IConveyorMoveNode> GetSources(IConveyorMoveNode node)
        {
            // May return null when the node has no incoming edges, unlike GetNodesInPosition which
            // returns an empty sequence.
            return reverseGraph.GetOrDefault(node);
        }
        
        public IEnumerable<IConveyorMoveNode> GetDestinations(IConveyorMoveNode node)
        {
            return graph.GetOrDefault(node);
        }

        public IEnumerable<IConveyorMoveNode> GetNodesInPosition(GridPosition pos)
        {
            // Missing positions give an empty sequence so callers can enumerate without a null
            // check.
            var origin = posToNodes.GetOrDefault(pos);
            if (origin == null) return Enumerable.Empty<IConveyorMoveNode>();
            return origin;
        }
        
        public void ChangeRailDirection(GridPosition src, GridPosition dest)
        {
            // Only queued here; the graph changes on the next Simulate.
            changedRailDirections.Add(new KeyValuePair<GridPosition, GridPosition>(src, dest));
        }
        
        public void AddInputOutput(IInputOutputGraphNode inout)
        {
            AddNodeToGraph(inout);
        }

        public void RemoveInputOutput(IInputOutputGraphNode inout)
        {
            RemoveNodeFromGraph(inout);
        }

        private void AddTransportComponent(IConveyorMoveNode comp)
        {
            AddNodeToGraph(comp);
        }

        private void RemoveTransportComponent(IConveyorMoveNode comp)
        {
            RemoveNodeFromGraph(comp);
        }
        
        /// <summary>
        /// The node is indexed before any connection is made, so AddWaitingConnectionsToNode and
        /// GetValidDestNodes can see it. Outgoing edges come from the node's declared destination
        /// positions, and incoming edges come from sources that were already waiting on this
        /// position.
        /// </summary>
        private void AddNodeToGraph(IConveyorMoveNode node)
        {
            GridPosition nodePos = GetNodePosition(node);
            posToNodes.GetOrAddNew(nodePos).Add(node);
            allNodes.Add(node);
            
            switch (node)
            {
                case MapObjectComponentTransport transport:
                    // A transport can declare several destination positions; each one is
                    // registered separately.
                    transport.GetDestinations().Iterate(x => AddConnectionToDestPos(node, x));
                    break;
                case MapObjectComponentRailCrossing railCrossing:
                    AddConnectionToDestPos(node, railCrossing.ExitToPosition);
                    break;
                case OutputGraphNode outNode:
                    AddConnectionToDestPos(node, outNode.position);
                    break;
                case InputGraphNode inNode:
                    AddInputToGraph(inNode);
                    break;
            }

            AddWaitingConnectionsToNode(node, nodePos);
        }
        
        private void AddConnectionToDestPos(IConveyorMoveNode srcNode, GridPosition dstPos)
        {
            // The destination is recorded even if nothing stands at dstPos yet, so a node placed
            // there later is linked by AddWaitingConnectionsToNode.
            destinationPosToSrcNodes.GetOrAddNew(dstPos).Add(srcNode);
            srcNodeToDestinationPos.GetOrAddNew(srcNode).Add(dstPos);
            
            var validNodes = GetValidDestNodes(dstPos, srcNode);
            if (validNodes == null) return;
            validNodes.Iterate(dstNode =>
            {
                if (IsConnectionValid(srcNode, dstNode))
                {
                    AddConnectionToGraph(srcNode, dstNode);
                }
            });
        }

        private void AddInputToGraph(InputGraphNode dstNode)
        {
            inputs.GetOrAddNew(dstNode.position).Add(dstNode);
            
            // An input takes items from nodes at SrcDstPosition, so existing nodes there become
            // its sources.
            var validNodes = GetValidSrcNodes(dstNode.SrcDstPosition, dstNode);
            if (validNodes == null) return;
            validNodes.Iterate(srcNode =>
            {
                if (IsConnectionValid(srcNode, dstNode))
                {
                    AddConnectionToGraph(srcNode, dstNode);
                }
            });
        }
        
        private void AddRailDirectionInternal(GridPosition srcPos, GridPosition dstPos)
        {
            // Every transport at srcPos is turned to point at dstPos. Any transport at dstPos that
            // was waiting on srcPos, or already had an edge back to it, loses that wait and that
            // edge first. Example: belts at A and B feeding each other; after
            // ChangeRailDirection(A, B), the edge B→A is removed and the edge A→B is added.
            var nodesAtSrc = posToNodes.GetOrDefault(srcPos) ?? Enumerable.Empty<IConveyorMoveNode>();
            foreach (IConveyorMoveNode transportComponent in nodesAtSrc)
            {
                if (transportComponent is MapObjectComponentTransport)
                {
                    if (posToNodes.ContainsKey(dstPos))
                    {
                        foreach (IConveyorMoveNode neighbour in posToNodes[dstPos])
                        {
                            RemoveAwaitingDestination(neighbour, srcPos);
                            if (!graph.ContainsKey(neighbour)) continue;
                            if (graph[neighbour].Contains(transportComponent))
                            {
                                RemoveConnectionFromGraph(neighbour, transportComponent);
                            }
                        }
                    }

                    AddConnectionToDestPos(transportComponent, dstPos);
                }
            }
        }
        
        /// <summary>
        /// The positions are copied to an array because each removal changes the set being
        /// enumerated and can delete it entirely.
        /// </summary>
        private void RemoveAwaitingDestination(IConveyorMoveNode srcNode)
        {
            var destPositions = srcNodeToDestinationPos.GetOrDefault(srcNode);
            if (destPositions == null) return;
            
            var destPositionsArray = destPositions.ToArray();
            if (destPositionsArray == null) return;

            destPositionsArray.Iterate(dstPos => RemoveAwaitingDestination(srcNode, dstPos));
        }
        
        private void RemoveAwaitingDestination(IConveyorMoveNode srcNode, GridPosition dstPos)
        {
            destinationPosToSrcNodes.RemoveByKeyAndValWithCleanup(dstPos, srcNode);
            srcNodeToDestinationPos.RemoveByKeyAndValWithCleanup(srcNode, dstPos);
        }
        
        /// <summary>
        /// Two cases for a newly placed node: sources already waiting on its position gain it as a
        /// destination, and inputs registered at its position gain it as a source.
        /// </summary>
        private void AddWaitingConnectionsToNode(IConveyorMoveNode node, GridPosition nodePos)
        {
            var destinations = destinationPosToSrcNodes.GetOrDefault(nodePos);
            destinations?.Iterate(srcNode =>
            {
                IConveyorMoveNode dstNode = node;
                if (IsConnectionValid(srcNode, dstNode))
                {
                    AddConnectionToGraph(srcNode, dstNode);
                }
            });
            var inputsAtPos = inputs.GetOrDefault(nodePos);
            inputsAtPos?.Iterate(dstNode =>
            {
                IConveyorMoveNode srcNode = node;
                if (IsConnectionValid(srcNode, dstNode))
                {
                    AddConnectionToGraph(srcNode, dstNode);
                }
            });
        }

        /// <summary>
        /// Outputs are never destinations and inputs never sources. A crossing accepts items only
        /// from its EnterFromPosition and sends them only to its ExitToPosition. When both ends are
        /// crossings, only the destination's entry check is applied, because that branch returns
        /// first. An output may not feed an input directly.
        /// </summary>
        private bool IsConnectionValid(IConveyorMoveNode srcNode, IConveyorMoveNode dstNode)
        {
            if (dstNode is OutputGraphNode) return false;
            if (srcNode is InputGraphNode) return false;

            if (dstNode is MapObjectComponentRailCrossing dstCrossing)
            {
                return dstCrossing.EnterFromPosition == srcNode.NodePosition;
            }

            if (srcNode is MapObjectComponentRailCrossing srcCrossing)
            {
                return srcCrossing.ExitToPosition == dstNode.NodePosition;
            }

            if (dstNode is InputGraphNode && srcNode is OutputGraphNode) return false;
            
            return true;
        }

        private void AddConnectionToGraph(IConveyorMoveNode src, IConveyorMoveNode dst)
        {
            graph.GetOrAddNew(src).Add(dst);
            reverseGraph.GetOrAddNew(dst).Add(src);
            // The rail connection is by position, so several node-level edges between the same two
            // positions map onto one pair.
            this.RailConnectionsManager.AddConnection(GetNodePosition(src), GetNodePosition(dst));

            // Belts are pointed only at real map nodes; an edge into an input/output node does not
            // change the belt's destination.
            if (src is MapObjectComponentTransport belt && !(dst is IInputOutputGraphNode))
            {
                belt.SetDestination(GetNodePosition(dst));
            }
        }
        
        private void RemoveConnectionFromGraph(IConveyorMoveNode src, IConveyorMoveNode dst)
        {
            graph.RemoveByKeyAndValWithCleanup(src, dst);
            reverseGraph.RemoveByKeyAndValWithCleanup(dst, src);

            GridPosition srcPos = GetNodePosition(src);
            GridPosition dstPos = GetNodePosition(dst);
            // Because several nodes can share a position, the position-level link survives while
            // any node at srcPos still has an edge to any node at dstPos. The rail connection is
            // dropped only when neither direction remains, but the belt destination is dropped as
            // soon as the src→dst direction is gone.
            if (!AreStillConnected(srcPos, dstPos))
            {
                if (!AreStillConnected(dstPos, srcPos))
                    this.RailConnectionsManager.RemoveConnection(GetNodePosition(src), dstPos);
                
                if (src is MapObjectComponentTransport belt)
                {
                    belt.RemoveDestination(dstPos);
                }
            }
        }

        private bool AreStillConnected(GridPosition srcPos, GridPosition dstPos)
        {
            // Scans every node at srcPos and each of its outgoing edges, comparing the destination
            // node's position with dstPos.
            return posToNodes.ContainsKey(srcPos) && !posToNodes[srcPos].Where(nodeInSrcPos => graph.ContainsKey(nodeInSrcPos) && (!graph[nodeInSrcPos].Where(dstNode => dstNode.NodePosition == dstPos).IsEmpty())).IsEmpty();
        }
        
        private void RemoveNodeFromGraph(IConveyorMoveNode node)
        {
            GridPosition nodePos = GetNodePosition(node);
            // The node is dropped from allNodes before the existence check, so an unindexed node
            // is still removed from that set.
            allNodes.Remove(node);
            
            if (!posToNodes.ContainsKey(nodePos) || !posToNodes[nodePos].Contains(node))
            {
                Utils.LogException($"Trying to remove conveyor node that doesn't exist: {node} at {(string)nodePos}");
                return;
            }
            
            // The pending destinations are cleared first, so nodes placed later will not link back
            // to the removed node.
            RemoveAwaitingDestination(node);
            if (node is InputGraphNode inNode)
            {
                inputs.RemoveByKeyAndValWithCleanup(inNode.SrcDstPosition, inNode);
            }
            // The node is unindexed before its edges are removed, so AreStillConnected no longer
            // counts it when deciding whether position-level links remain.
            bool removedFromPosIndex = posToNodes.RemoveByKeyAndValWithCleanup(nodePos, node);
            
            if (graph.ContainsKey(node))
            {
                // Edge sets are copied to arrays because RemoveConnectionFromGraph changes them
                // and may remove the key.
                foreach (var outNeighbour in graph[node].ToArray())
                {
                    RemoveConnectionFromGraph(node, outNeighbour);
                }
            }

            if (reverseGraph.ContainsKey(node))
            {
                foreach (var inNeighbour in reverseGraph[node].ToArray())
                {
                    RemoveConnectionFromGraph(inNeighbour, node);
                }
            }
            
            // RailConnectionsManager is told about the removal only when the position index
            // actually held this node.
            if (removedFromPosIndex) this.RailConnectionsManager.NodeRemoved(node.NodePosition);

            onNodeRemoved?.Invoke(node);
        }

        private GridPosition GetNodePosition(IConveyorMoveNode node)
        {
            return node.NodePosition;
        }
        
        private IEnumerable<IConveyorMoveNode> GetValidDestNodes(GridPosition dstPos, IConveyorMoveNode srcNode)
        {
            var dest = posToNodes.GetOrDefault(dstPos);
            // Null means nothing is at the position, while an empty filtered result means nodes
            // exist but none accept a link from srcNode.
            if (dest == null) return null;

            return dest.Where(dstNode => IsConnectionValid(srcNode, dstNode));
        }
        
        private IEnumerable<IConveyorMoveNode> GetValidSrcNodes(GridPosition srcPos, IConveyorMoveNode dstNode)
        {
            var src = posToNodes.GetOrDefault(srcPos);
            if (src == null) return null;

            return src.Where(srcNode => IsConnectionValid(srcNode, dstNode));
        }
    }
}
