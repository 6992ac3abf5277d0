namespace Infrastructure
{
    /// <summary>
    /// Part of an entity. A component is an entity itself: its EntityId is its id within its
    /// owner, and it can hold sub-components built from the sub-component states of its own state.
    /// </summary>
    public class GameComponent : GameEntity, IGameComponent
    {
        /// <summary>
        /// The entity this component belongs to.
        /// </summary>
        protected GameEntity entity;

        public GameComponent ThisComponent => this;

        public GameComponent(GameComponentState state, GameEntity entity) : base(state)
        {
            this.entity = entity;
        }

        /// <summary>
        /// Called when the component is removed from its entity or its entity is destroyed.
        /// Overrides drop their subscriptions here and call the base.
        /// </summary>
        public virtual void ComponentRemoved()
        {
        }
    }
}
