/*
 * A move task that walks a unit to a fixed saved destination along a jump point search path,
 * returning null once it has arrived.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UnitComponentMoveTask : UnitComponent, IMoveTask
    {
        protected AstarResult astarResult;

        public WorldPosition Destination => State.dest;

        public float MaxVelocity => Unit.Speed;
        public Vector2 CurrentVelocity { get; set; }
        public EntityFilterType BlockedTilesFilter { get; protected set; }

        protected State.UnitComponentMoveTaskState State => (State.UnitComponentMoveTaskState)state;

        public UnitComponentMoveTask(State.UnitComponentMoveTaskState state, Unit unit) : base(state, unit)
        {
            BlockedTilesFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy");
        }

        public WorldPosition GetMoveDirection()
        {
            if (astarResult == null)
            {
                astarResult = Map.JumpPointSearchManager.GetOrCreateCalculator(BlockedTilesFilter)
                    .GetPath(MapEntity.GridPosition, Destination.ToGridPosition(), 0);
            }

            // When no path is found, the failure is logged and null is returned, the same value as
            // for arrival.
            if (astarResult == null)
            {
                Utils.LogException("I'm totally stuck!");
                return null;
            }

            while (true)
            {
                // Steers at the next path node, or at the destination itself once the path is used
                // up. Example: with path [A, B] and the unit within the arrived distance of A, A
                // is dropped and the direction to B is returned.
                var dir = (astarResult.path.Count > 0 ? astarResult.path[0].ToWorldCenter() : Destination) - MapEntity.CenterPosition;

                if (astarResult.path.Count == 0 && dir.GetMagnitudeSquared() <= NumericConstants.TempMoveArrivedDistance) //arrived at final destination
                {
                    return null;
                }
                if (dir.GetMagnitudeSquared() <= NumericConstants.TempMoveArrivedDistance) // arrived at next node, dequeue
                {
                    astarResult.path.RemoveAt(0);
                }
                else
                {
                    return dir;
                }
            }
        }
    }
}
