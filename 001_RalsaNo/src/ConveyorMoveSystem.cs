/*
 * Moves carts through a graph of conveyor nodes in one pass, working backwards from nodes that
 * have no exits. This way each destination has had its own move attempt before its sources are
 * asked to move into it. The InitData callbacks supply every fact about the graph and perform the
 * actual moves. A single-exit source moves at once when allowed. A source with several exits waits
 * until each of its exits has visited it, then moves to one allowed exit. Only nodes reachable
 * backwards from an exit-less node are visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class ConveyorMoveSystem<TNode>
    {
        /// <summary>
        /// Per-source tally for a multi-exit node during one PerformMovements pass. unmarkedExits
        /// counts the exits that have not yet visited this source as a destination, and
        /// availableExits collects the exits that accepted a move.
        /// </summary>
        public class MultiExitStatus
        {
            public int unmarkedExits;
            public HashSet<TNode> availableExits = new HashSet<TNode>();

            public MultiExitStatus(int unmarkedExits)
            {
                this.unmarkedExits = unmarkedExits;
            }
        }

        public class InitData
        {
            public Func<IEnumerable<TNode>> getAllNodes;
            public Func<TNode, IEnumerable<TNode>> getExits;
            public Func<TNode, IEnumerable<TNode>> getSources;
            public Func<TNode, /* source */ TNode, /* dest */ bool> canMove;
            public Action<TNode, /* source */ TNode /* dest */ > moveCart;

        }

        public bool debug;
        protected InitData initData;


        public ConveyorMoveSystem(InitData initData)
        {
            this.initData = initData;
        }

        public void PerformMovements()
        {
            if (debug) Debug.LogWarning("New movement calc");
            // add all nodes without exits to a queue
            Queue<TNode> queue = new Queue<TNode>();
            foreach (var at in this.initData.getAllNodes())
            {
                if (!this.initData.getExits(at).Any())
                {
                    queue.Enqueue(at);
                }
            }

            // for each node in queue, obtain its input positions
            var dict = new Dictionary<TNode, int>();
            var multiExitStatuses = new Dictionary<TNode, MultiExitStatus>();
            while (queue.Count > 0)
            {
                var dest = queue.Dequeue();
                // skip is how many of dest's sources were handled before a multi-exit source
                // paused it. Sources are enumerated again from the start and the first skip of
                // them are passed over, so getSources must return them in a stable order.
                int skip = dict.GetOrDefault(dest, 0);
                if(debug) Debug.Log($"Iterating {dest}, skipping: {skip}");
                int nodesIterated = -1;
                foreach (var source in this.initData.getSources(dest)){
                    if(debug) Debug.Log("Source: " + source);
                    nodesIterated += 1;
                    if(nodesIterated < skip){
                        if(debug) Debug.Log("Skipping");
                        continue;
                    }

                    var canMove = this.initData.canMove(source, dest);

                    // if this node has more than one exit, we need to handle be smart
                    if (this.initData.getExits(source).IsSingle())
                    {
                        // source only has one exit, simply move and add it to the queue
                        if (canMove)
                        {
                            this.MoveCart(source, dest);
                            if(debug) Debug.Log("Moving");
                        }

                        queue.Enqueue(source);
                        continue;
                    }

                    if(debug) Debug.Log("Source has multiple exits");

                    this.HandleMultiExit(source, dest, canMove, multiExitStatuses, queue);

                    // Pause dest at this multi-exit source and resume just after it later;
                    // HandleMultiExit re-enqueues dest once all of the source's exits have been
                    // seen. Example: with sources [A, M, B] and M multi-exit, A is handled, M
                    // pauses dest with skip 2, and on resume only B is processed.
                    dict[dest] = nodesIterated + 1;
                    break;
                }
            }
        }

        protected void HandleMultiExit(TNode source, TNode dest, bool canMove, Dictionary<TNode, MultiExitStatus> multiExitStatuses, Queue<TNode> destQueue)
        {
            // The dictionary is created fresh for each pass and keyed by source; the count starts
            // at the source's number of exits and drops by one per visiting exit.
            var multiExitStatus = multiExitStatuses.GetOrAddFunc(source, () => new MultiExitStatus(this.initData.getExits(source).Count()));
            if (canMove)
            {
                multiExitStatus.availableExits.Add(dest);
            }

            multiExitStatus.unmarkedExits--;
            if(debug) Debug.LogFormat("Available exits: {0}, Unmarked: {1}", multiExitStatus.availableExits.Count, multiExitStatus.unmarkedExits);

            if (multiExitStatus.unmarkedExits == 0)
            {
                // all exits have been checked, move one if at least one is available
                if (multiExitStatus.availableExits.Count > 0)
                {
                    // First is taken from a HashSet, so which allowed exit wins does not follow
                    // the order of getExits.
                    MoveCart(source, multiExitStatus.availableExits.First());
                }

                // all go back to queue
                foreach (var a in this.initData.getExits(source))
                {
                    // Re-enqueueing every exit lets each paused destination resume past this
                    // source, and enqueueing the source continues the walk upstream.
                    destQueue.Enqueue(a);
                }

                destQueue.Enqueue(source);
            }
        }

        protected void MoveCart(TNode source, TNode dest)
        {
            initData.moveCart(source, dest);
        }
    }
}
