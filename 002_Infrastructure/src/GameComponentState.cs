using System;
using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Saved form of a component. A component is itself an entity, so its state is an entity
    /// state whose components are the sub-components (for example the info components kept while
    /// a building is under construction). The id is given by the owning entity's state when the
    /// component state is added to it.
    /// </summary>
    [Serializable]
    public abstract class GameComponentState : GameEntityState, IGameComponentState
    {
        protected GameComponentState(List<GameComponentState> subComponents) : base(0, subComponents)
        {
        }

        /// <summary>
        /// Builds the live component for the given owner. Returns null when the owner is of the
        /// wrong kind; the owner then keeps no component for this state.
        /// </summary>
        public abstract GameComponent CreateComponent(GameEntity obj);
    }
}
