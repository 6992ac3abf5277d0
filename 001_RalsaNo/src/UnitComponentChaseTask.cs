/*
 * A move task that steers a unit toward another map entity along a jump point search path. The
 * target is resolved from a saved reference after caching. The task listens for that entity's
 * removal, which removes this component, and for its grid changes, which drop the current path so
 * the next GetMoveDirection replans. The path itself is not saved, so it is recomputed after
 * loading.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UnitComponentChaseTask : UnitComponent, IMoveTask
    {
        protected AstarResult astarResult;
        public MapEntity Target { get; protected set; }

        public float MaxVelocity => Unit.Speed;
        public Vector2 CurrentVelocity { get; set; }

        protected State.UnitComponentChaseTaskState State => (State.UnitComponentChaseTaskState)state;
        public EntityFilterType BlockedTilesFilter { get; protected set; }

        public UnitComponentChaseTask(State.UnitComponentChaseTaskState state, Unit unit) : base(state, unit)
        {
            BlockedTilesFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy");
            astarResult = null;
        }

        public override void InitAfterCaching()
        {
            base.InitAfterCaching();
            Target = Map.GetComponentFromRef<MapEntityComponent>(State.targetRef).MapEntity;
            Map.GetEntityManager(Target).onEntityRemoved += EntityRemoved;
            Target.onGridChanged += TargetPosChagned;
        }

        public override void ComponentRemoved()
        {
            // Both the entity-removed and the grid-changed handlers are detached here.
            Map.GetEntityManager(Target).onEntityRemoved -= EntityRemoved;
            Target.onGridChanged -= TargetPosChagned;
            base.ComponentRemoved();
        }

        public WorldPosition GetMoveDirection()
        {
            if (astarResult == null)
            {
                astarResult = Map.JumpPointSearchManager.GetOrCreateCalculator(BlockedTilesFilter)
                    .GetPath(MapEntity.GridPosition, Target.GetPositions(), 1);
            }

            while (true)
            {
                // With no path, or once every node is consumed, steering goes straight at the
                // target's center.
                if (astarResult == null || astarResult.path.Count == 0)
                {
                    return Target.CenterPosition - MapEntity.CenterPosition;
                }

                var dir = astarResult.path[0].ToWorldCenter() - MapEntity.CenterPosition;
                // The threshold is compared with the squared distance. Nodes already reached are
                // dropped in the loop until one is far enough away to steer toward.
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

        protected void EntityRemoved(MapEntity entity)
        {
            if (entity == Target)
            {
                MapEntity.RemoveComponent(this);
            }
        }

        protected void TargetPosChagned()
        {
            astarResult = null;
        }
    }
}
