/*
 * Resolves one step of cart movement over a graph of conveyor nodes that the InitData callbacks
 * supply. PerformMovements marks each node Free, Blocked (it holds a cart) or Pending (its cart
 * wants to move), then searches depth-first from each Pending node. A source first recurses into a
 * Pending destination, so downstream carts move before upstream ones. A Free destination takes one
 * waiting source, and a chain that loops back on itself rotates all its carts at once. Round-robin
 * counters spread carts over normal exits and over competing sources; they persist across calls,
 * while statuses are rebuilt on each call.
 */
namespace RalsaNo {

  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Infrastructure;
  using UnityEngine;

  public class NewConveyorMoveSystem<TNode> where TNode : class {

    public enum NodeStatus {
      Pending,
      Calculating,
      Free,
      Blocked 
    }

    public class InitData {

      public Func<IEnumerable<TNode>> getAllNodes;
      public Func<TNode, IEnumerable<TNode>> getPriorityExits;
      public Func<TNode, IEnumerable<TNode>> getNormalExits;
      public Func<TNode, IEnumerable<TNode>> getSources;
      public Func<TNode, TNode, bool> wantsToMove;
      public Action<TNode, TNode> moveCart;
      public Func<TNode, bool> isNodeWithCart;
      public Func<TNode, NewTransportCart> getCart;
      public Action<NewTransportCart, TNode> moveSavedCart;

    }

    protected InitData initData;
    protected Dictionary<TNode, NodeStatus> statuses;
    /// <summary>
    /// Maps each node being searched to the node whose search reached it, so a closed loop can be
    /// walked backwards from the closing source to the node where the loop started.
    /// </summary>
    protected Dictionary<TNode, TNode> currentIteratedSources;
    /// <summary>
    /// Per-source rotation offset for normal exits; the next dictionary holds a per-destination
    /// offset for competing sources, and neither is cleared between PerformMovements calls.
    /// </summary>
    protected Dictionary<TNode, int> destRoundRobin = new Dictionary<TNode, int>();
    protected Dictionary<TNode, int> srcRoundRobin = new Dictionary<TNode, int>();

    public NewConveyorMoveSystem(InitData initData) {
      this.initData = initData;
    }

    public void PerformMovements() {
      statuses = new Dictionary<TNode, NodeStatus>();
      currentIteratedSources = new Dictionary<TNode, TNode>();
      var queue = new Queue<TNode>();
      foreach (var node in initData.getAllNodes()) {
        statuses[node] = initData.isNodeWithCart(node)
          ? NodeStatus.Blocked
          : NodeStatus.Free;
        var exits = initData.getPriorityExits(node).Concat(initData.getNormalExits(node));
        foreach (var exit in exits) {
          if (initData.wantsToMove(node, exit)) {
            statuses[node] = NodeStatus.Pending;
            // A node with several wanted exits is queued once per exit, and the Pending check on
            // dequeue turns the later copies into no-ops.
            queue.Enqueue(node);
          }
        }
      }
      // Every node's status is set before any search starts, because a search reads the statuses
      // of exits and sources.
      while (queue.Count > 0) {
        var next = queue.Dequeue();
        if (statuses[next] == NodeStatus.Pending) {
          IterateSource(next);
        }
      }
    }

    protected void IterateSource(TNode src) {
      statuses[src] = NodeStatus.Calculating;
      var dsts = GetDestinationsByPriority(src);
      foreach (var dst in dsts) {
        AdvanceDestRobin(src, dst);
        if (initData.wantsToMove(src, dst)) {
          IterateConnection(src, dst);
          // Any status other than Calculating means this node is already settled: it moved out
          // (Free) or was rotated in a loop (Blocked), so its remaining destinations are skipped.
          if (statuses[src] != NodeStatus.Calculating) {
            return;
          }
        }
      }
      statuses[src] = NodeStatus.Blocked;
    }

    protected void IterateConnection(TNode src, TNode dst) {
      if (statuses[dst] == NodeStatus.Pending) {
        currentIteratedSources[dst] = src;
        IterateSource(dst);
      }
      // Calculating means dst is on the current search path, so a loop has closed. Example:
      // A→B→C→A records B's searcher as A and C's as B. From src C the walk moves B's cart into C
      // and A's into B, then the cart saved from C goes into A.
      if (statuses[dst] == NodeStatus.Calculating) {
        var curr = src;
        var cart = initData.getCart(src);
        while (!curr.Equals(dst)) {
          MoveCart(currentIteratedSources[curr], curr);
          curr = currentIteratedSources[curr];
        }
        MoveLastCycle(cart, src, dst);
      }
      // The cart is chosen among all Pending or Calculating sources that want dst, and it may come
      // from a node other than src; src then stays Calculating and tries its next exit.
      if (statuses[dst] == NodeStatus.Free) {
        foreach (var potentialSrc in GetSourcesByPriority(dst)) {
          MoveCart(potentialSrc, dst);
          // GetSourcesByPriority has just stored this key, so the increment always finds it.
          ++srcRoundRobin[dst];
          return;
        }
      }
    }

    protected void MoveCart(TNode src, TNode dst) {
      initData.moveCart(src, dst);
      statuses[src] = NodeStatus.Free;
      statuses[dst] = NodeStatus.Blocked;
    }

    protected void MoveLastCycle(NewTransportCart cart, TNode source, TNode dest) {
      // Do not modify node data elements when changing blocked cart first, as 
      // initData.getCart will fail on IomStack nodes, thus always use initData.moveSavedCart
      // and set the correct statuses.
      statuses[source] = NodeStatus.Blocked;
      statuses[dest] = NodeStatus.Blocked;
      initData.moveSavedCart(cart, dest);
    }

    protected IEnumerable<TNode> GetDestinationsByPriority(TNode src) {
      var priorityChoices = initData.getPriorityExits(src);
      var normalChoices = new Queue<TNode>(initData.getNormalExits(src));
      // The stored offset is reduced modulo the exit count, with a floor of 1 so an empty list
      // does not divide by zero. Example: counter 4 with three normal exits gives 1, turning
      // [A,B,C] into [B,C,A]. Priority exits are never rotated.
      var rr = destRoundRobin[src] = destRoundRobin.GetOrDefault(src) % Mathf.Max(1, normalChoices.Count);
      for (var i = 0; i < rr; ++i) {
        normalChoices.Enqueue(normalChoices.Dequeue());
      }
      return priorityChoices.Concat(normalChoices);
    }

    // input nodes will always grab the first avaiable conveyor from a round robin
    protected void AdvanceDestRobin(TNode src, TNode dst) {
      if (dst is InputGraphNode) {
        return;
      }
      // Counted for every destination tried, priority ones included; the key exists because
      // GetDestinationsByPriority stored it first.
      ++destRoundRobin[src];
    }

    protected IEnumerable<TNode> GetSourcesByPriority(TNode dst) {
      var rrqueue = new Queue<TNode>(
        initData.getSources(dst)
          .Where(src => 
            (statuses[src] == NodeStatus.Pending || statuses[src] == NodeStatus.Calculating) 
            && initData.wantsToMove(src, dst)
          )
      );
      // Same rotation as for destinations, applied only to sources that are still unsettled and
      // want this destination.
      var rr = srcRoundRobin[dst] = srcRoundRobin.GetOrDefault(dst) % Mathf.Max(1, rrqueue.Count);
      for (var i = 0; i < rr; ++i) {
        rrqueue.Enqueue(rrqueue.Dequeue());
      }
      return rrqueue;
    }

  }

}
