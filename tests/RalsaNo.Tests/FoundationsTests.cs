/*
 * Unit checks for the value types and helpers that map code rests on. They cover grid and world
 * position conversion and arithmetic, weighted distance with a diagonal cost, MinHeap order after
 * priority updates, and id counters that continue from shared state. They also check that
 * ConnectionDirections is copied by value and that seeded random draws repeat. Each test builds
 * its own values and shares no state with the others.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;
using Xunit;

namespace RalsaNo.Tests
{
    /// <summary>
    /// Grid/world position rules, the heap's order, ids, connection masks and seeded randomness.
    /// </summary>
    public class FoundationsTests
    {
        [Fact]
        public void WorldToGridFloorsIncludingNegatives()
        {
            // Conversion floors toward negative infinity: 2.99 gives 2, and -0.5 gives -1 rather
            // than 0 as truncation would.
            Assert.Equal(new GridPosition(2, 3), new WorldPosition(2.99f, 3f).ToGridPosition());
            Assert.Equal(new GridPosition(-1, -1), new WorldPosition(-0.5f, -0.01f).ToGridPosition());
        }

        [Fact]
        public void GridToWorldPointsOfATile()
        {
            // A negative y shows that tile points are offsets from the bottom-left corner: the
            // centre adds 0.5, the top right adds 1.
            var tile = new GridPosition(4, -2);
            Assert.Equal(new WorldPosition(4f, -2f), tile.ToWorldPosition());
            Assert.Equal(new WorldPosition(4.5f, -1.5f), tile.ToWorldCenter());
            Assert.Equal(new WorldPosition(5f, -1f), tile.ToWorldTopRight());
            // The centre maps back to its own tile, so flooring and the half-tile offset agree.
            Assert.Equal(tile, tile.ToWorldCenter().ToGridPosition());
        }

        [Fact]
        public void WorldYIsUnityZ()
        {
            var pos = new WorldPosition(1f, 2f);
            // The map's y becomes Unity's z and the given height fills Unity's y; FromVector3
            // drops the height, 9 here.
            Assert.Equal(new Vector3(1f, 7f, 2f), pos.ToVector3(7f));
            Assert.Equal(pos, WorldPosition.FromVector3(new Vector3(1f, 9f, 2f)));
            Assert.Equal(new Vector2(1f, 2f), pos.ToVector2());
        }

        [Fact]
        public void PositionsAreValueKeys()
        {
            var dict = new Dictionary<GridPosition, int> { [new GridPosition(1, 2)] = 5 };
            Assert.Equal(5, dict[new GridPosition(1, 2)]);
            Assert.True(new GridPosition(1, 2) == new GridPosition(1, 2));
            // The inequality holds against null, so the operator handles a null operand.
            Assert.True(new GridPosition(1, 2) != null);
            // An empty list returns the fallback passed in.
            Assert.Equal(GridPosition.NA, new List<GridPosition>().GetRandomElement(GridPosition.NA));
            // The explicit string cast formats as (x, y).
            Assert.Equal("(1, 2)", (string)new GridPosition(1, 2));
        }

        [Fact]
        public void PositionArithmetic()
        {
            Assert.Equal(new GridPosition(3, -1), new GridPosition(1, 1) + new GridPosition(2, -2));
            // (3, 2) minus (1, 1) is (2, 1), and times 2 gives (4, 2).
            Assert.Equal(new GridPosition(4, 2), (new GridPosition(3, 2) - GridPosition.One) * 2);
            // (3, 4) minus (1, 1) is (2, 3), and halved gives (1, 1.5).
            Assert.Equal(new WorldPosition(1f, 1.5f), (new WorldPosition(3f, 4f) - new WorldPosition(1f, 1f)) / 2f);
            // 3² + 4² = 25; the result stays squared, no root is taken.
            Assert.Equal(25f, new WorldPosition(3f, 4f).GetDistanceSquared(WorldPosition.Zero));
        }

        [Fact]
        public void DistanceMultipliedUsesDiagonalCost()
        {
            // From (0, 0) to (3, 2): two diagonal steps at 141 each reach (2, 2), then one
            // straight step of 100 covers the last x.
            Assert.Equal(2 * 141 + 100, MapUtils.GetDistanceMultiplied(new GridPosition(0, 0), new GridPosition(3, 2), 141));
            // Without a cost argument, the same measure from (0, 0) to (3, 4) comes to 500.
            Assert.Equal(500, MapUtils.GetDistanceMultiplied(new GridPosition(0, 0), new GridPosition(3, 4)));
        }

        [Fact]
        public void HeapExtractsInPriorityOrderAfterUpdates()
        {
            var heap = new MinHeap<string, int>(2);
            heap.Insert("a", 5);
            heap.Insert("b", 3);
            heap.Insert("c", 9);
            heap.Insert("d", 1);
            // Lowering c from 9 to 0 moves it to the front.
            heap.Update("c", 0);
            // Raising d from 1 to 7 moves it behind a at 5, so both kinds of update are covered;
            // the final order is c 0, b 3, a 5, d 7.
            heap.Update("d", 7);
            var order = new List<string>();
            while (heap.Count > 0)
            {
                order.Add(heap.ExtractMin().Key);
            }
            Assert.Equal(new[] { "c", "b", "a", "d" }, order);
        }

        [Fact]
        public void IdsContinueFromRestoredState()
        {
            var state = new ObjectIdsManagerState();
            var ids = new ObjectIdsManager(state);
            Assert.Equal(1u, ids.GetNextId());
            Assert.Equal(2u, ids.GetNextId());
            // The second manager shares the first one's state object and picks up at 3, so the
            // counter is kept in the state.
            Assert.Equal(3u, new ObjectIdsManager(state).GetNextId());
        }

        [Fact]
        public void ConnectionDirectionsCopiesAreIndependent()
        {
            var dict = new Dictionary<GridPosition, ConnectionDirections>();
            var pos = new GridPosition(0, 0);
            // GetOrDefault covers the missing key, and the chained result of Add is written back
            // into the dictionary.
            dict[pos] = dict.GetOrDefault(pos).Add(MapSearcher.Up).Add(MapSearcher.UpRight);
            ConnectionDirections copy = dict[pos];
            // Removing the diagonals from the copy leaves only Up there, while the dictionary
            // entry keeps both directions.
            copy.Remove(MapSearcher.diagonalDirections);
            Assert.Equal(1, copy.ConnectionsCount);
            Assert.Equal(2, dict[pos].ConnectionsCount);
            Assert.Equal(MapSearcher.Right, Utils.GetConnectedDirectionFromPositions(pos, new GridPosition(1, 0)));
            // A diagonal neighbour gives -1, not a direction, while (1, 0) gives Right.
            Assert.Equal(-1, Utils.GetConnectedDirectionFromPositions(pos, new GridPosition(1, 1)));
        }

        [Fact]
        public void SeededGeneratorRepeats()
        {
            // Two generators with the same seed must give the same 20 draws.
            var a = new RandomGenerator(42);
            var b = new RandomGenerator(42);
            var first = Enumerable.Range(0, 20).Select(_ => a.RangeInt(0, 1000)).ToList();
            Assert.Equal(first, Enumerable.Range(0, 20).Select(_ => b.RangeInt(0, 1000)));
        }
    }
}
