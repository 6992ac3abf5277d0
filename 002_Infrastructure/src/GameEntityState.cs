using System;
using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Saved form of a GameEntity: its id and the states of its components. Component ids are
    /// handed out here, counting up from 1 per entity, so a saved reference to a component
    /// (component id plus entity id) stays valid after a load. Id 0 is never given to a component;
    /// references use it to point at the entity itself.
    /// </summary>
    [Serializable]
    public class GameEntityState
    {
        public uint id;
        public List<GameComponentState> components;

        /// <summary>
        /// The last component id handed out. Saved, so ids are never reused, not even those of
        /// removed components.
        /// </summary>
        uint lastComponentId;

        /// <summary>
        /// False keeps the entity out of saves (see MapEntityManagerState).
        /// </summary>
        public virtual bool ShouldSave
        {
            get { return true; }
        }

        /// <summary>
        /// The given component states are fresh ones (from a type's config or built by the
        /// caller), so each gets a new id here. A null list gives an entity without components.
        /// </summary>
        public GameEntityState(uint id, List<GameComponentState> components)
        {
            this.id = id;
            this.components = components ?? new List<GameComponentState>();
            foreach (GameComponentState component in this.components)
            {
                component.id = NextComponentId();
            }
        }

        /// <summary>
        /// Adds the state of a component that the entity will create when it is built from this
        /// state.
        /// </summary>
        public void AddComponentState(GameComponentState componentState)
        {
            componentState.id = NextComponentId();
            components.Add(componentState);
        }

        /// <summary>
        /// Components without state (see GameEntity.AddStatelessComponent) take their id from the
        /// same counter.
        /// </summary>
        public uint NextComponentId()
        {
            lastComponentId++;
            return lastComponentId;
        }
    }
}
