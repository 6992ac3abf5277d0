/*
 * Finds a route on the grid from one tile to the nearest of several targets, using A* with jump
 * point search over a blocked-tile map. GetPath turns each target into the passable tiles within
 * the given distance of it, then expands nodes from a min-heap ordered by cost plus heuristic.
 * IterateNode prunes neighbors and jumps along each direction to the next jump point; the search
 * stops at the first goal tile taken from the heap. Diagonal steps need both adjacent straight
 * tiles passable, and the returned path lists jump points rather than every tile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Infrastructure;
using Debug = UnityEngine.Debug;

namespace RalsaNo
{
	public class JumpPointPathCalculator
	{
		private MapInstance map;
		private BlockedTilesInstance blockedTiles;

		/// <summary>
		/// gCosts and parents are sized once and reused across searches; their entries mean
		/// something only for tiles visited in the current search, which closedNodes and
		/// visitedNodes track and which are reallocated per search.
		/// </summary>
		private int[,] gCosts;
		private GridPosition[,] parents;
		private bool[,] closedNodes;
		private bool[,] visitedNodes;

		/// <summary>
		/// Goal tiles mapped to the target they stand for; reaching any key ends the search and its
		/// value becomes chosenTarget.
		/// </summary>
		private Dictionary<GridPosition, GridPosition> matchingForTarget;

		private MinHeap<GridPosition, int> openNodes;

		private IHeuristicCalculator heuristic;

		public JumpPointPathCalculator(MapInstance map, BlockedTilesInstance blockedTiles, IHeuristicCalculator heuristic = null)
		{
			this.map = map;
			this.blockedTiles = blockedTiles;
			this.heuristic = heuristic ?? new DefaultHeuristicCalculator();

			this.gCosts = new int[map.Size.x, map.Size.y];
			this.parents = new GridPosition[map.Size.x, map.Size.y];
		}

		public AstarResult GetPath(GridPosition source, IEnumerable<GridPosition> targets, float distance){
			if(targets.Count() == 0){
				Debug.LogWarning("GetPath with no targets from source: " + source);
				return null;
			}

			// A tile near two targets keeps whichever target was written last.
			matchingForTarget = new Dictionary<GridPosition, GridPosition>();
			foreach(var target in targets){
				foreach(var neighbor in target.GetNeighbors(distance, true)){
					if(IsPassable(neighbor.x, neighbor.y)){
						matchingForTarget[neighbor] = target;	
					}
				}
			}

			// No target has a passable tile within distance, so no search is run.
			if(matchingForTarget.Count == 0){
				return null;
			}

			closedNodes = new bool[this.map.Size.x, this.map.Size.y];
			visitedNodes = new bool[this.map.Size.x, this.map.Size.y];
			openNodes = new MinHeap<GridPosition, int>(this.map.Size.x * this.map.Size.y / 2);
			openNodes.Insert(source, 0);

			CalculateNodeH(source, matchingForTarget.Keys);
			gCosts[source.x, source.y] = 0;
			// A null parent marks the source, so IterateNode expands all eight directions from it.
			parents[source.x, source.y] = null;

			while(true){
				if(openNodes.Count == 0){
					return null;
				}
				var curr = GetNextNode();
				// Goals are tested when taken from the heap, so the one returned had the lowest
				// cost plus heuristic among open nodes; if the source itself is a goal tile, the
				// path is empty.
				if(IsTargetReached(curr)){
					openNodes = null;
					return GetResult(source, curr);
				}
				IterateNode(curr, matchingForTarget.Keys);
			}
		}

		public AstarResult GetPath(GridPosition source, GridPosition target, int distance){
			return GetPath(source, new List<GridPosition>() { target }, distance);
		}

		#region helpers

		private bool IsPassable(int x, int y){
			return MapUtils.IsInBounds(x, y, this.blockedTiles.blockedTiles)
				&& !this.blockedTiles.blockedTiles[x, y];
		}

		private int CalculateNodeH(GridPosition node, IEnumerable<GridPosition> targets){
			var minH = int.MaxValue;
			foreach(var target in targets){
				int nodeH = GetNodeH(node, target);
				if(nodeH < minH){
					minH = nodeH;
				}
			}
			return minH;
		}
		private int GetNodeH(GridPosition node, GridPosition target){
			return this.heuristic.GetHeuristic(node, target);
		}

		GridPosition GetNextNode() {
			return openNodes.ExtractMin().Key;
		}

		private bool IsTargetReached(GridPosition node){
			return matchingForTarget.ContainsKey(node);
		}

		private AstarResult GetResult(GridPosition source, GridPosition finalNode){

			return new AstarResult() {
				start = source,
				path = GetPath(source, finalNode),
				chosenTarget = matchingForTarget[finalNode]
			};
		}

		/// <summary>
		/// Walks parents back from the final node, prepending each, so the list runs from the first
		/// jump point after source to the final node and leaves source out.
		/// </summary>
		private List<GridPosition> GetPath(GridPosition source, GridPosition finalNode){
			var path = new List<GridPosition>();

			var curr = finalNode;
			while(curr != source){
				path.Insert(0, curr);
				curr = parents[curr.x, curr.y];
			}
			return path;
		}
		#endregion

		#region Jump point search, non optimal

		private void IterateNode(GridPosition node, IEnumerable<GridPosition> targets){
			closedNodes[node.x, node.y] = true;
			// The travel direction is the parent-to-node offset reduced to -1, 0 or 1 per axis; a
			// jump from (0,0) to (3,3) gives (1,1).
			int direction_x = parents[node.x, node.y] == null ? 0 : (node.x - parents[node.x, node.y].x);
			int direction_y = parents[node.x, node.y] == null ? 0 : (node.y - parents[node.x, node.y].y);

			direction_x = Normalize(direction_x);
			direction_y = Normalize(direction_y);

			foreach(var neighbor in PruneNeighbors(node, direction_x, direction_y)){
				if(!CanPass(node, neighbor)) continue;

				int dx = neighbor.x - node.x;
				int dy = neighbor.y - node.y;
				var jumpPoint = GetJumpPoint(neighbor, dx, dy);
				if((jumpPoint == null) || closedNodes[jumpPoint.x, jumpPoint.y])
					continue;

				// The cost charges the whole jump at once with the diagonal-weighted grid
				// distance; the heuristic is taken to the nearest goal tile.
				int gTemp = gCosts[node.x, node.y] + MapUtils.GetDistanceMultiplied(node, jumpPoint, DijkstraPathCalculator.DiagonalCost);
				int fVal = CalculateNodeH(jumpPoint, targets) + gTemp;
				if(visitedNodes[jumpPoint.x, jumpPoint.y])
				{
					if( gTemp >= gCosts[jumpPoint.x, jumpPoint.y] )
						continue;

					openNodes.Update(jumpPoint, fVal);
				}
				else
				{
					openNodes.Insert(jumpPoint, fVal);
					visitedNodes[jumpPoint.x, jumpPoint.y] = true;
				}

				gCosts[jumpPoint.x, jumpPoint.y] = gTemp;
				parents[jumpPoint.x, jumpPoint.y] = node;
			}
		}

		private List<GridPosition> PruneNeighbors(GridPosition node, int dx, int dy){
			
			List<GridPosition> res = new List<GridPosition>();
			if(dx == 0 && dy == 0){ // no parent
				for(int ix = -1; ix <= 1; ix++){
					for(int iy = -1; iy <= 1; iy++){
						if(ix == 0 && iy == 0) continue;
						if(map.IsInBounds(node.x + ix, node.y + iy)){
							GridPosition pos = new GridPosition(node.x + ix, node.y + iy);
							res.Add(pos);
						}
					}
				}
				return res;
			}

			if(dx == 0 || dy == 0){ // non diagonal
				return PruneNonDiagonal(node, dx, dy);
			} else { // diagonal, neighbors
				return PruneDiagonal(node, dx, dy);
			}
		}

		private List<GridPosition> PruneNonDiagonal(GridPosition node, int dx, int dy){
			List<GridPosition> res = new List<GridPosition>();

			int n_x = node.x + dx;
			int n_y = node.y + dy;

			// For straight travel, block is the tile behind on each side, forced is the tile
			// beside the node and alt is the forward diagonal. Moving east (dx=1, dy=0) from (5,5)
			// with (4,4) blocked adds (5,4) and (6,4) besides the natural (6,5).
			int[] block_x = dx == 0 ? new int[]{ node.x - 1, node.x + 1 } : new int[] { node.x - dx, node.x - dx };
			int[] block_y = dy == 0 ? new int[]{ node.y - 1, node.y + 1 } : new int[] { node.y - dy, node.y - dy };
			int[] forced_x = dx == 0 ? new int[]{ node.x - 1, node.x + 1 } : new int[] { node.x, node.x };
			int[] forced_y = dy == 0 ? new int[]{ node.y - 1, node.y + 1 } : new int[] { node.y, node.y };

			int[] alt_x = dx == 0 ? new int[]{ node.x - 1, node.x + 1 } : new int[] { node.x + dx, node.x + dx };
			int[] alt_y = dy == 0 ? new int[]{ node.y - 1, node.y + 1 } : new int[] { node.y + dy, node.y + dy };

			bool n_inBounds = map.IsInBounds(n_x, n_y);

			if(n_inBounds) {
				res.Add(new GridPosition(n_x, n_y));
			}

			for(int i = 0; i < 2; i++){
				if(map.IsInBounds(block_x[i], block_y[i]) && !IsPassable(block_x[i], block_y[i])){
					res.Add(new GridPosition(forced_x[i], forced_y[i]));
					if(n_inBounds) res.Add(new GridPosition(alt_x[i], alt_y[i]));
				}
			}
			return res;
		}

		/// <summary>
		/// Diagonal travel keeps only the two straight components and the diagonal itself, the
		/// diagonal only when both straight tiles are in bounds; no forced neighbors are added.
		/// </summary>
		private List<GridPosition> PruneDiagonal(GridPosition node, int dx, int dy){
			List<GridPosition> res = new List<GridPosition>();

			int n_x = node.x + dx;
			int n_y = node.y + dy;

			bool n_inBounds = map.IsInBounds(n_x, node.y);
			bool n_inBounds2 = map.IsInBounds(node.x, n_y);

			if(n_inBounds) {
				res.Add(new GridPosition(n_x, node.y));
			}
			if(n_inBounds2) {
				res.Add(new GridPosition(node.x, n_y));
			}

			if(n_inBounds && n_inBounds2) {
				res.Add(new GridPosition(n_x, n_y));
			}

			return res;
		}

		private bool CanPass(GridPosition source, GridPosition dest){
			// A straight step needs only the destination passable; a diagonal step also needs both
			// tiles it passes between, so corners are never cut.
			if(source.x == dest.x || source.y == dest.y)
				return IsPassable(dest.x, dest.y);
			return IsPassable(dest.x, dest.y)
				&& IsPassable(source.x, dest.y)
				&& IsPassable(dest.x, source.y);
		}

		private GridPosition GetJumpPoint(GridPosition node, int dx, int dy){
			
			if(!IsPassable(node.x, node.y)){
				return null;
			}
			if(IsTargetReached(node)){ // is target
				return node;
			}

			if(dx == 0 || dy == 0){ // non diagonal
				return GetJumpPointNonDiagonal(node, dx, dy);
			} else { // diagonal
				return GetJumpPointDiagonal(node, dx, dy);
			}
		}

		private GridPosition GetJumpPointNonDiagonal(GridPosition node, int dx, int dy){
			int[] block_x = dx == 0 ? new int[]{ node.x - 1, node.x + 1 } : new int[] { node.x - dx, node.x - dx };
			int[] block_y = dy == 0 ? new int[]{ node.y - 1, node.y + 1 } : new int[] { node.y - dy, node.y - dy };
			int[] forced_x = dx == 0 ? new int[]{ node.x - 1, node.x + 1 } : new int[] { node.x, node.x };
			int[] forced_y = dy == 0 ? new int[]{ node.y - 1, node.y + 1 } : new int[] { node.y, node.y };
			// check if next node is bounds
			int n_x = node.x + dx;
			int n_y = node.y + dy;
			bool n_inBounds = map.IsInBounds(n_x, n_y);
			// check for forced neighbours
			for(int i = 0; i < 2; i++){
				// A straight run stops at a tile whose behind-side tile is blocked while the tile
				// beside it is open, so that open side tile is expanded from this node.
				if(map.IsInBounds(block_x[i], block_y[i]) && !IsPassable(block_x[i], block_y[i]) && IsPassable(forced_x[i], forced_y[i])){
					// is forced neighbour
					return node;
				}
			}
			// no forced neightbours, check next node for jump point
			if(!n_inBounds) return null;
			return GetJumpPoint(new GridPosition(n_x, n_y), dx, dy);
		}

		private GridPosition GetJumpPointDiagonal(GridPosition node, int dx, int dy){
			// check if next node is bounds
			int n_x = node.x + dx;
			int n_y = node.y + dy;
			bool n_inBounds = map.IsInBounds(n_x, node.y);
			bool n_inBounds2 = map.IsInBounds(node.x, n_y);
			// check further along this direction
			if(n_inBounds && GetJumpPoint(new GridPosition(n_x, node.y), dx, 0) != null)
				return node;
			if(n_inBounds2 && GetJumpPoint(new GridPosition(node.x, n_y), 0, dy) != null)
				return node;

			// was not jump point, check next node in this direction
			// but only if can pass diagonal
			if(n_inBounds && n_inBounds2 // valid node
				&& IsPassable(n_x, node.y) && IsPassable(node.x, n_y)){
				return GetJumpPoint(new GridPosition(n_x, n_y), dx, dy);
			}
			// no more jump point
			return null;
		}

		private int Normalize(int x){
			if(x > 0)
				return 1;
			if(x < 0)
				return -1;
			return 0;
		}

		#endregion
	}
}
