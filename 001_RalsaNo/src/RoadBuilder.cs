/*
 * Works out and builds rail paths on the map grid and links them into the transport graph.
 * GetRailPositionsToBuild turns a start and end tile into an L-shaped path. BuildRails first
 * checks every path tile and aborts before changing anything if one fails. It then turns existing
 * track in the middle of the path into crossings or reverts crossings at the path ends, and then
 * builds new rail or redirects existing track tile by tile. Objects with inventories at the two
 * ends get an output selection or an input slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class RoadBuilder
    {
        MapInstance map;
        BuildManager buildManager;
        NewTransportGraphManager graphManager;

        public RoadBuilder(MapInstance map, BuildManager buildManager)
        {
            this.buildManager = buildManager;
            this.map = map;
            graphManager = map.TransportGraphManager;
        }

        /// <summary>
        /// Returns the tiles from startGrid to endGrid inclusive, running along one axis and then
        /// the other; firstX true means X first.
        /// </summary>
        public static List<GridPosition> GetRailPositionsToBuild(GridPosition startGrid, GridPosition endGrid, ref bool firstX)
        {
            List<GridPosition> result = new List<GridPosition>();

            if (startGrid == endGrid)
                return Utils.MakeList(startGrid);

            int diffX = endGrid.x - startGrid.x;
            int diffY = endGrid.y - startGrid.y;

            // A straight vertical drag sets Y first and a straight horizontal drag sets X first. A
            // diagonal drag keeps the caller's value, so the bend follows the axis the drag
            // started along.
            if (diffX == 0)
            {
                firstX = false;
            }
            if (diffY == 0)
            {
                firstX = true;
            }
            // An axis with zero difference gets step -1, which is never applied because that axis
            // is already complete.
            int stepX = (diffX > 0) ? 1 : -1;
            int stepY = (diffY > 0) ? 1 : -1;

            int currentX = 0;
            int currentY = 0;

            int iterations = 0;
            while (currentX != diffX || currentY != diffY)
            {
                result.Add(new GridPosition(startGrid.x + currentX, startGrid.y + currentY));

                // With firstX, X advances until diffX is reached and then Y does; without it, the
                // order is reversed. Each iteration moves exactly one axis by one tile.
                int stepUsedX = firstX ? (currentX == diffX ? 0 : stepX) : (currentY != diffY ? 0 : stepX);
                int stepUsedY = firstX ? (currentX != diffX ? 0 : stepY) : (currentY == diffY ? 0 : stepY);

                currentX += stepUsedX;
                currentY += stepUsedY;

                iterations++;
                // At 1000 iterations it logs an exception once, and the loop keeps going.
                if (iterations == 1000)
                    Utils.LogException("Road positions calc took more than 1000 iterations. This shouldn't happen.");
            }

            // The loop stops on reaching endGrid without adding it, so it is added here.
            result.Add(endGrid);

            return result;
        }

        public int BuildRails(IEnumerable<GridPosition> grids, ConstructionType constructionType)
        {
            if (grids == null)
                return 0;

            var tilesToBuild = new List<GridPosition>(grids);

            if (tilesToBuild.Count < 2)
                return 0;

            var startPosition = tilesToBuild[0];
            var endPosition = tilesToBuild[tilesToBuild.Count - 1];

            // The object on the start tile that has an output inventory is treated as the path's
            // source, and its tiles are excluded from building.
            var firstObject = map.ObjectsManager.GetObjectsInTile(startPosition).FirstOrDefault(x => !x.GetComponentsOfType<IOutputInventory>().IsEmpty());
            var firstObjPositions = new HashSet<GridPosition>(firstObject?.Positions ?? new List<GridPosition>());

            // Likewise, the object on the end tile that has an input inventory is treated as the
            // destination.
            var lastObject = map.ObjectsManager.GetObjectsInTile(endPosition).FirstOrDefault(x => !x.GetComponentsOfType<IInputInventory>().IsEmpty());
            var lastObjPositions = new HashSet<GridPosition>(lastObject?.Positions ?? new List<GridPosition>());

            var tilesActuallyBuilt = new List<GridPosition>();

            foreach (var gridPos in tilesToBuild)
            {
                if (firstObjPositions.Contains(gridPos) || lastObjPositions.Contains(gridPos))
                    continue;

                string failReason;
                // A tile with an existing transport node needs no build check, because it will
                // only be redirected. Any other failing tile aborts the whole path with its reason
                // shown, before anything has been changed.
                if (!graphManager.DoesPosHaveTransportNode(gridPos) && !buildManager.IsMatchBuildLimits(constructionType, map, gridPos.ToWorldCenter(), 0, out failReason))
                {
                    GameUtils.ShowErrorMessageWithSound(failReason, "error");
                    return 0;
                }

                tilesActuallyBuilt.Add(gridPos);
            }

            // Reached when every tile of the path belonged to one of the end objects.
            if (tilesActuallyBuilt.Count == 0)
            {
                AudioManager.PlayClipAtCamera("error");
                return 0;
            }

            // True only for the first new rail built.
            bool updateVisualNeighbours = true;
            int built = 0;
            // Tiles turned into crossings or back into rails; the build pass leaves them alone.
            var doneCrossingCleanup = new HashSet<GridPosition>();

            for (int index = 0; index < tilesToBuild.Count; index++)
            {
                var gridPos = tilesToBuild[index];

                if (firstObjPositions.Contains(gridPos) || lastObjPositions.Contains(gridPos))
                    continue;

                // Crossing work only concerns tiles that already hold track.
                if (!graphManager.DoesPosHaveTransportNode(gridPos))
                    continue;

                GridPosition crossingDirOne;
                GridPosition crossingDirTwo;
                // this will be essentially executed if it's the middle tile and there was no crossing in that one before.
                if (ShouldMakeCrossing(tilesToBuild, index, out crossingDirOne, out crossingDirTwo))
                {
                    Debug.Log("Make crossing. Directions: " + crossingDirOne + " / " + crossingDirTwo);
                    // Every graph-node object on the tile is removed before the crossing object is
                    // placed.
                    foreach (var rotObj in map.ObjectsManager.GetObjectsInTile(gridPos).Where(x => x.GetComponentOfType<MapObjectComponentGraphNodeBase>() != null).ToHashSet())
                    {
                        map.ObjectsManager.RemoveObject(rotObj);
                    }
                    var rotation = GetCrossingRotation(crossingDirOne, crossingDirTwo);
                    var crossingType = TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectCrossing);
                    map.ObjectsManager.AddObject(crossingType.CreateObjectState(gridPos.ToWorldCenter(), rotation));
                    built++;
                    doneCrossingCleanup.Add(gridPos);
                }

                // this will be executed only if gridPos is first or last tile in queue and there was a crossing - remove the crossing and update transport directions
                if (CheckAndCancelCrossing(tilesToBuild, index, constructionType.ConstructedObject))
                {
                    built++;
                    doneCrossingCleanup.Add(gridPos);
                }
            }

            // actually build
            for (int index = 0; index < tilesActuallyBuilt.Count; index++)
            {
                var gridPos = tilesActuallyBuilt[index];
                // The last tile gets no next position, so it is built without a direction and is
                // not redirected.
                var nextPos = (index == tilesActuallyBuilt.Count - 1) ? null : tilesActuallyBuilt[index + 1];

                // skip tiles already handled by the crossing cleanups in the first loop
                if (doneCrossingCleanup.Contains(gridPos))
                    continue;

                if (graphManager.DoesPosHaveTransportNode(gridPos))
                {
                    // there is already a building in this position - only change the transport directions
                    if (nextPos != null)
                        graphManager.ChangeRailDirection(gridPos, nextPos);
                }
                else
                {
                    // it's a simple rail - just build it
                    var components = nextPos != null ? new List<GameComponentState>
                    {
                        new ConstructionInfoComponentState(new MapObjComponentConstructionDirectionState(nextPos))
                    } : null;

                    var res = buildManager.BuildObject(constructionType, map, gridPos.ToWorldCenter(), 0, false, components, updateVisualNeighbours);
                    if (res == null)
                    {
                        // should not happen
                        Utils.LogException("Can't build road on {0} even though passed check before", gridPos);
                        // Returns the count so far; rails already built stay on the map.
                        return built;
                    }
                    built++;
                    updateVisualNeighbours = false;
                }
            }

            if (firstObject != null)
            {
                // The source object opens its output selection for the first built tile.
                OutputSelectionUtils.OpenOutputSelectWindow(firstObject, tilesActuallyBuilt[0], map);
            }
            if (lastObject != null)
            {
                // The destination gets an input slot at the last built tile.
                map.TransportSystem.InputOutputManager.AddSlot(lastObject, tilesActuallyBuilt[tilesActuallyBuilt.Count - 1]);
            }

            return built;
        }

        private bool ShouldMakeCrossing(List<GridPosition> tilesToBuild, int index, out GridPosition resultDir1, out GridPosition resultDir2)
        {
            resultDir1 = null;
            resultDir2 = null;

            // Only tiles with path neighbours on both sides can become crossings.
            if (index == 0 || index == tilesToBuild.Count - 1)
                return false;

            var gridPos = tilesToBuild[index];
            var firstPos = tilesToBuild[index - 1];
            var nextPos = tilesToBuild[index + 1];

            // The path must pass straight through: from (1,2) over (2,2) to (3,2), both steps are
            // (1,0).
            var direction = gridPos - firstPos;
            var nextDirection = nextPos - gridPos;
            if (direction != nextDirection)
                return false;
            else
                resultDir1 = direction;

            bool isCrossing = false;
            bool isSameCrossing = false;
            // crossings
            graphManager.GetNodesInPosition(gridPos)?.Iterate(x =>
            {
                if (x is MapObjectComponentRailCrossing)
                {
                    isCrossing = true;
                    if (((MapObjectComponentRailCrossing)x).ExitToPosition == nextPos)
                    {
                        isSameCrossing = true;
                    }
                }
            });

            // The tile is already a crossing that leads to the next path tile, so nothing changes.
            if (isSameCrossing)
                return false;

            // Keeps the existing directions on the other axis than the path: with the path going
            // (1,0), the offsets (0,1) and (0,-1) stay.
            var moreDirections = GetExistingTransportDirections(gridPos).Where(x => !((x.x == 0) == (direction.x == 0))).ToHashSet();
            // On an existing crossing the first such direction is used. On plain track a crossing
            // is made only if the tile one step back along that direction also leads that way, so
            // the other track runs through this tile.
            foreach (var dir in moreDirections)
            {
                if (isCrossing)
                {
                    resultDir2 = GetExistingTransportDirections(gridPos).Contains(dir) ? dir : (dir * -1);
                    return true;
                }
                else if (GetExistingTransportDirections(gridPos - dir).Contains(dir))
                {
                    resultDir2 = dir;
                    return true;
                }
            }

            return false;
        }

        private bool CheckAndCancelCrossing(List<GridPosition> tilesToBuild, int index, MapObjectType railsType)
        {
            // Only the first and last tile of the path are handled here.
            if (index != 0 && index != tilesToBuild.Count - 1)
                return false;

            var gridPos = tilesToBuild[index];
            var crossingExits = new List<GridPosition>();
            var crossingEntrances = new List<GridPosition>();
            MapObject crossingObj = null;

            // Collects the entry and exit positions of each crossing node on the tile, and the
            // crossing object itself.
            graphManager.GetNodesInPosition(gridPos)?.Iterate(x =>
            {
                if (x is MapObjectComponentRailCrossing)
                {
                    crossingExits.Add(((MapObjectComponentRailCrossing)x).ExitToPosition);
                    crossingEntrances.Add(((MapObjectComponentRailCrossing)x).EnterFromPosition);
                    crossingObj = ((MapObjectComponentRailCrossing)x).MapObject;
                }
            });
            if (crossingObj == null)
                return false;


            if (index == 0)
            {
                var checkPos = tilesToBuild[index + 1];
                // At the path start, the crossing stays if it already exits toward the next path
                // tile.
                if (crossingExits.Contains(checkPos))
                    return false;

                // Otherwise the crossing is replaced by a plain rail at rotation 0, which is
                // directed toward the next path tile and toward the first two former exits.
                map.ObjectsManager.RemoveObject(crossingObj);
                map.ObjectsManager.AddObject(railsType.CreateObjectState(gridPos.ToWorldCenter(), 0));

                graphManager.ChangeRailDirection(gridPos, checkPos);
                graphManager.ChangeRailDirection(gridPos, crossingExits[0]);
                graphManager.ChangeRailDirection(gridPos, crossingExits[1]);
            }
            else
            {
                var checkPos = tilesToBuild[index - 1];
                // At the path end, the crossing stays if it is already entered from the previous
                // path tile; otherwise the previous tile is linked into this one.
                if (crossingEntrances.Contains(checkPos))
                    return false;

                map.ObjectsManager.RemoveObject(crossingObj);
                map.ObjectsManager.AddObject(railsType.CreateObjectState(gridPos.ToWorldCenter(), 0));

                graphManager.ChangeRailDirection(checkPos, gridPos);
                graphManager.ChangeRailDirection(gridPos, crossingExits[0]);
                graphManager.ChangeRailDirection(gridPos, crossingExits[1]);
            }

            return true;
        }

        HashSet<GridPosition> GetExistingTransportDirections(GridPosition pos)
        {
            // Collects the offsets from pos to each destination of every node on pos: pos (3,3)
            // with a destination at (4,3) gives (1,0). The set is empty when pos has no nodes.
            var directions = new HashSet<GridPosition>();
            graphManager.GetNodesInPosition(pos)?.Iterate(node =>
            {
                graphManager.GetDestinations(node)?.Iterate(dest =>
                {
                    directions.Add(dest.NodePosition - pos);
                });
            });
            return directions;
        }

        int GetCrossingRotation(GridPosition dir1, GridPosition dir2)
        {
            List<int> directions = new List<int>();
            directions.Add(MapSearcher.GridPositionToDirection(dir1));
            directions.Add(MapSearcher.GridPositionToDirection(dir2));
            // Sorting makes the argument order irrelevant. The smaller value is returned, so 1 and
            // 2 give 1, except that the pair 0 and 3 gives 3.
            directions.Sort();
            if (directions[0] == 0 && directions[1] == 3)
                return 3;
            else
                return directions[0];
        }
    }
}
