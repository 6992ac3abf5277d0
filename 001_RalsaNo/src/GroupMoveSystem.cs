/*
 * Moves every unit with an IMoveTask component each tick using steering. The unit's velocity
 * vector is rotated by a summed angle from three sources: the task's wanted direction, separation
 * from nearby units, and repulsion from blocked or off-map cells in the 3x3 area around it. The
 * speed is then accelerated toward MaxVelocity, and the unit moves unless the destination cell is
 * off the map or blocked. Tasks are tracked through the units manager's component handlers. Tasks
 * whose wanted direction is null or zero are collected during the loop and their components
 * removed afterwards.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class GroupMoveSystem
    {
        protected MapInstance map;
        protected BlockedTilesManager blockedTilesManager;
        
        protected HashSet<IMoveTask> moveTasks;

        protected float blockDistance;
        /// <summary>
        /// Cached square so distances can be compared without a square root.
        /// </summary>
        protected float blockDistanceSqr;

        public GroupMoveSystem(MapInstance map, BlockedTilesManager blockedTilesManager)
        {
            this.map = map;
            this.blockedTilesManager = blockedTilesManager;
            moveTasks = new HashSet<IMoveTask>();
            blockDistance = NumericConstants.TempMoveBlockDistance;
            blockDistanceSqr = blockDistance * blockDistance;
            map.UnitsManager.RegisterComponentHandler<IMoveTask>(AddMoveTask, RemoveMoveTask);
        }
        
        public void Simulate(float deltaTime)
        {
            // A near-zero step would move nothing, so the tick is skipped.
            if (deltaTime.FloatEqual(0, 0.0001f))
                return;

            // Failed tasks are removed after the loop, since removing components may change
            // moveTasks through the registered handler while it is being enumerated.
            List<IMoveTask> toRemove = new List<IMoveTask>();
            foreach (var movement in moveTasks)
            {
                if (!MoveUnit(movement, deltaTime))
                {
                    toRemove.Add(movement);
                }
            }

            foreach (var movement in toRemove)
            {
                movement.MapEntity.RemoveComponent(movement.ThisComponent);
            }
        }

        protected void AddMoveTask(IMoveTask component)
        {
            moveTasks.Add(component);
        }

        protected void RemoveMoveTask(IMoveTask component)
        {
            moveTasks.Remove(component);
        }

        /// <summary>
        /// Move unit
        /// </summary>
        /// <param name="movement"></param>
        /// <param name="deltaTime"></param>
        /// <returns>True if move is successful, False if move fails and move task has to be removed</returns>
        protected bool MoveUnit(IMoveTask movement, float deltaTime)
        {
            // When GameUtils.CheckUnblockUnit reports true, the unit skips steering this tick but
            // keeps its task.
            if (GameUtils.CheckUnblockUnit(map, movement.MapEntity, movement.BlockedTilesFilter))
                return true;

            var wantedDirection = movement.GetMoveDirection();
            // A null or zero direction ends the task: velocity is zeroed and false makes Simulate
            // remove the component.
            if (wantedDirection == null || wantedDirection.IsZero())
            {
                movement.CurrentVelocity = Vector2.zero;
                return false;
            }
            // A zero velocity has no heading to rotate, so it is seeded with a tiny vector along
            // the wanted direction, e.g. wanted (3,4) gives (0.0006, 0.0008).
            if (movement.CurrentVelocity == Vector2.zero)
            {
                if (wantedDirection == null)
                {
                    movement.CurrentVelocity = Vector2.up * .001f;
                }
                else
                {
                    movement.CurrentVelocity = wantedDirection.ToVector2().normalized * .001f;
                }
            }

            // Idea from the steering groups and behaviors
            // https://gamedevelopment.tutsplus.com/series/understanding-steering-behaviors--gamedev-12732
            var wantedDirectionSteering = GetWantedDirectionSteering(movement, wantedDirection);
            var pos = movement.Unit.CenterPosition;
            var neighbors = map.UnitsManager.UnitPositionManager.GetUnitsInRange(pos, NumericConstants.TempSteeringNeighborDistance, null);
            // The range query includes the unit itself, which is removed so it does not count as
            // its own neighbour.
            neighbors.Remove(movement.Unit);
            var separationSteering = GetSeparationSteering(movement, pos, neighbors);

            var steering = wantedDirectionSteering + separationSteering;
            var blockedInstance = blockedTilesManager.GetOrCreateBlockerMap(movement.BlockedTilesFilter);
            var blockerSteering = GetBlockerSteering(movement, blockedInstance.blockedTiles);
            // The steering sum is an angle in degrees, scaled by deltaTime and the speed
            // multiplier and clamped to ±180. Applied around Vector3.back, a positive value turns
            // the velocity clockwise, matching the sign from GetSteeringFromDesiredVector.
            var rotatedVelocity = Quaternion.AngleAxis(Mathf.Clamp((steering + blockerSteering) * (deltaTime * NumericConstants.TempSteeringSpeedMultiplier), -180, 180), Vector3.back) * movement.CurrentVelocity;
            // Only speeds below max are accelerated; a faster velocity keeps its magnitude. E.g.
            // magnitude 0.001, max 3 and a step of 0.5 give 0.501.
            if (rotatedVelocity.sqrMagnitude < movement.MaxVelocity * movement.MaxVelocity)
            {
                var moveTowards = Mathf.MoveTowards(rotatedVelocity.magnitude, movement.MaxVelocity, NumericConstants.TempSteeringAcceleration * deltaTime);
                rotatedVelocity = rotatedVelocity.normalized * moveTowards;
            }

            movement.CurrentVelocity = rotatedVelocity;
            
            AdvanceMove(movement, deltaTime, blockedInstance);
            return true;
        }

        protected void AdvanceMove(IMoveTask movement, float deltaTime, BlockedTilesInstance blockedInstance)
        {
            var change = WorldPosition.FromVector2(movement.CurrentVelocity * deltaTime);
            var newPosition = movement.Unit.CenterPosition + change;
            var newGridPosition = newPosition.ToGridPosition();
            var blockedTiles = blockedInstance.blockedTiles;
            // The whole step is rejected if the target cell is off the map or blocked. The unit
            // stays put but keeps its velocity, so steering can turn it next tick.
            if (!map.IsInBounds(newGridPosition) || blockedTiles[newGridPosition.x, newGridPosition.y])
                return;
            movement.Unit.SetPosition(newPosition);
        }

        protected float GetWantedDirectionSteering(IMoveTask movement, WorldPosition wantedDirection)
        {
            if (wantedDirection == null)
                return 0f;
            // Faster units get a stronger pull toward the wanted direction: max velocity 6 gives
            // multiplier 2, and anything up to 3 stays at 1.
            var directionMultiplier = Mathf.Max(1, movement.MaxVelocity / 3f);
            return GetSteeringFromDesiredVector(movement, wantedDirection.ToVector2(), NumericConstants.TempSteeringFlowFieldStrength * directionMultiplier);
        }

        /// <summary>
        /// Boids separation steering algorithm. Instead of using the steering values directly, adds change to wanted direction.
        /// Exclude self from neighbors.
        /// </summary>
        /// <param name="moveComponent"></param>
        /// <returns></returns>
        protected float GetSeparationSteering(IMoveTask moveComponent, WorldPosition pos, List<Unit> neighbors)
        {
            // Boids separation algorithm
            var steering = 0f;
            foreach (var neighbor in neighbors)
            {
                var otherPos = neighbor.CenterPosition;
                // Squared distance, so it is compared against the squared start distance.
                var distance = pos.GetDistanceSquared(otherPos);
                // closer than 1.5^2
                if (distance < NumericConstants.TempSteeringSeperationStartDistance * NumericConstants.TempSteeringSeperationStartDistance)
                {
                    // Distance is squared, so subtract a tad more from it, because "Separation steering is generally very sensitive to distance"
                    var multiplier = 1f / Mathf.Max(0, Mathf.Sqrt(distance) - NumericConstants.TempSteeringSeperationMaxStrengthDistance);
                    var desiredVector = (pos - otherPos).ToVector2();
                    // When the neighbour is within TempSteeringSeperationMaxStrengthDistance, the
                    // multiplier is 1f/0, which is infinity, and GetSteeringFromDesiredVector
                    // returns a random turn. Min caps each contribution only from above.
                    steering += Mathf.Min(NumericConstants.TempSteeringSeparationMaxStrength, GetSteeringFromDesiredVector(moveComponent, desiredVector, multiplier * NumericConstants.TempSteeringSeparationStrength));
                }
            }
            return steering;
        }
        
        protected float GetBlockerSteering(IMoveTask moveComponent, bool[,] blockedCells)
        {
            var pos = moveComponent.Unit.CenterPosition;
            var gridPos = pos.ToGridPosition();

            var blockSteering = 0f;

            // Every blocked cell is treated as a 1x1 block.
            GridPosition blockerSize = new GridPosition(1, 1);
            var mapSize = map.Size;
            
            // Scans the unit's own cell and its eight neighbours.
            for (int x = gridPos.x - 1; x <= gridPos.x + 1; x++)
            {
                for (int y = gridPos.y - 1; y <= gridPos.y + 1; y++)
                {
                    if (x >= mapSize.x || x < 0 || y >= mapSize.y || y < 0)
                    {
                        // Safety measure, if someone somehow ends up out of bounds, close grids are blocked
                        var offMapBlockPos = new GridPosition(x, y);
                        blockSteering += GetSteeringAwayFromBlocker(moveComponent, offMapBlockPos.ToWorldCenter(), blockerSize, pos);
                    }
                    else if (blockedCells[x, y])
                    {
                        var blockerGridPos = new GridPosition(x, y);
                        var blockerWorldPos = blockerGridPos.ToWorldCenter();
                        blockSteering += GetSteeringAwayFromBlocker(moveComponent, blockerWorldPos, blockerSize, pos);
                    }
                }
            }

            return blockSteering;
        }

        protected float GetSteeringAwayFromBlocker(IMoveTask moveComponent, WorldPosition blockCenter, GridPosition cellSize, WorldPosition unitWorldPos)
        {
            // Repulsion is measured from the nearest point on the cell's edge rather than from its
            // center.
            var blockEdge = new MapObjectPositionCalc(blockCenter, cellSize, 0, true);
            var closestPoint = blockEdge.GetClosestWorldPosition(unitWorldPos);
            
            var blockerDist = unitWorldPos.GetDistanceSquared(closestPoint);
            // Within blockDistance the strength grows as distance shrinks. E.g. blockDistance 1
            // and squared distance 0.0625 give distance 0.25 and multiplier 4.
            if (blockerDist > 0 && blockerDist < blockDistanceSqr)
            {
                var multiplier = blockDistance / Mathf.Sqrt(blockerDist);
                var desiredVector = (unitWorldPos - closestPoint).ToVector2();
                return GetSteeringFromDesiredVector(moveComponent, desiredVector, multiplier * NumericConstants.TempSteeringBlockerSeparationStrength);
            }
            else if (blockerDist <= float.Epsilon && blockerDist >= -float.Epsilon)
            {
                var desiredVector = (unitWorldPos - blockCenter).ToVector2();
                return GetSteeringFromDesiredVector(moveComponent, desiredVector, NumericConstants.TempSteeringBlockerSeparationMaxStrength);
            }

            return 0f;
        }

        protected float GetSteeringFromDesiredVector(IMoveTask movement, Vector2 desired, float multiplier)
        {
            // An infinite multiplier, from a zero separation gap, becomes a random turn in
            // degrees.
            if (float.IsInfinity(multiplier))
            {
                return UnityEngine.Random.Range(-180f, 180f);
            }
            // Rotating so the current velocity points up makes the sign of x tell the side:
            // positive x means desired lies clockwise of the heading.
            var rotatedDesired = Quaternion.FromToRotation(movement.CurrentVelocity, Vector2.up) * desired;
            if (Mathf.Abs(rotatedDesired.x) < float.Epsilon)
            {
                return 0;
            }
            var sign = rotatedDesired.x > 0 ? 1 : -1;
            // The angle in degrees is divided by π, e.g. a perpendicular desire gives 90/π ≈ 28.6
            // before the multiplier.
            var angle = Vector2.Angle(Vector2.up, rotatedDesired) / Mathf.PI;
            return sign * multiplier * angle;
        }
    }
}
