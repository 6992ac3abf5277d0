/*
 * Raid AI part of a unit that exposes its state's group id and holds an optional chase task,
 * forgetting it once that task is removed.
 */
using RalsaNo.State;

namespace RalsaNo
{
    public class UnitComponentRaidAi : UnitComponentAiBase
    {
        // get for the group id
        public uint GroupId => State.groupId;

        //allows for global ability of pursuing functionality
        public UnitComponentChaseTask ChaseTask { get; set; }
        
        
        /// <summary>
        /// Casts the inherited state, which the constructor receives as this type.
        /// </summary>
        protected UnitComponentRaidAiState State => (UnitComponentRaidAiState) state;
        
        public UnitComponentRaidAi(UnitComponentRaidAiState state, Unit unit) : base(state, unit)
        {
        }

        protected override void ComponentRemoved(Infrastructure.GameComponent component)
        {
            // Clears ChaseTask only when the removed component is that task; base handling still
            // runs either way.
            if (component == ChaseTask)
            {
                ChaseTask = null;
            }
            
            base.ComponentRemoved(component);
        }
    }
}
