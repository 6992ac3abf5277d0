/*
 * An AI for units that defend a home position. It adds aggro, deaggro and indirect ranges read
 * from config, and slots for a chase task and a return-move task.
 */
using Infrastructure;

namespace RalsaNo
{
    public class UnitComponentDefensiveAi : UnitComponentAiBase
    {
        public float AggroRange { get; protected set; }
        public float DeaggroRange { get; protected set; }
        public float IndirectRange { get; protected set; }
        
        public UnitComponentChaseTask ChaseTask { get; set; }
        public UnitComponentMoveTask ReturnTask { get; set; }

        public WorldPosition HomePosition => State.homePosition;

        protected State.UnitComponentDefensiveAiState State => (State.UnitComponentDefensiveAiState)state;

        public UnitComponentDefensiveAi(State.UnitComponentDefensiveAiState state, Unit unit) : base(state, unit)
        {
            AggroRange = ComponentConfig.GetValue<float>(ConfigConstants.PropertyRange);
            // Without a deaggro setting, the unit drops aggro at the same range at which it gains
            // it.
            DeaggroRange = ComponentConfig.GetValueOrDefault(ConfigConstants.PropertyDeaggroRange, AggroRange);
            IndirectRange = ComponentConfig.GetValue<float>("indirect-range");
        }

        public void SetHomePosition(WorldPosition newHome)
        {
            State.homePosition = newHome;
        }
        
        protected override void ComponentRemoved(GameComponent component)
        {
            if (component == ChaseTask)
            {
                ChaseTask = null;
            }
            else if (component == ReturnTask)
            {
                ReturnTask = null;
            }
            // The base call runs regardless, so a component held both as ChaseTask and as the move
            // task is cleared from both.
            base.ComponentRemoved(component);
        }
    }
}
