/*
 * Base AI component for a unit that holds its attacker plus a current attack task and move task.
 * The tasks are saved as entity references in state and resolved back to components after caching.
 * Each setter updates the reference and the cached component together. Removing a child component
 * that is one of these tasks clears that task.
 */
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class UnitComponentAiBase : UnitComponent
    {
        protected State.UnitComponentAiBaseState State => (State.UnitComponentAiBaseState)state;

        public MapEntityComponentAttacker Attacker { get; protected set; }
        protected MapEntityComponentAttackTask _attackTask;
        public MapEntityComponentAttackTask AttackTask => _attackTask;
        protected IMoveTask _moveTask;
        public IMoveTask MoveTask => _moveTask;

        public UnitComponentAiBase(State.UnitComponentAiBaseState state, Unit unit) : base(state, unit)
        {
            unit.onChildComponentRemoved += ComponentRemoved;
        }

        public override void InitAfterCaching()
        {
            base.InitAfterCaching();
            Attacker = MapEntity.GetComponentsOfType<MapEntityComponentAttacker>().FirstOrDefault();
            _attackTask = Map.GetComponentFromRef<MapEntityComponentAttackTask>(State.attackTask);
            _moveTask = Map.GetComponentFromRef<IMoveTask>(State.moveTask);
        }

        public void SetAttackTask(MapEntityComponentAttackTask attack)
        {
            // Passing null clears both the saved reference and the cached task.
            State.attackTask = attack?.GetEntityRef();
            _attackTask = attack;
        }

        public void SetMoveTask(IMoveTask moveTask)
        {
            State.moveTask = moveTask?.GetEntityRef();
            _moveTask = moveTask;
        }

        protected virtual void ComponentRemoved(GameComponent component)
        {
            // Because of the else-if, only the first matching task is cleared.
            if (component == AttackTask)
            {
                SetAttackTask(null);
            }
            else if (component == MoveTask)
            {
                SetMoveTask(null);
            }
        }
    }
}
