using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
    /// <summary>
    /// Something made of components: map objects, units, the component holder of a type, and
    /// components themselves (which may hold sub-components). The live components are built from
    /// the component states in the entity's state, so an entity rebuilt from a loaded state gets
    /// the same components with the same ids.
    /// </summary>
    public class GameEntity : IGameEntity
    {
        protected GameEntityState state;

        /// <summary>
        /// Live components by component id.
        /// </summary>
        protected Dictionary<uint, GameComponent> components = new Dictionary<uint, GameComponent>();

        /// <summary>
        /// Raised for components added after the entity was built (AddComponent,
        /// AddStatelessComponent), not for those built from the state.
        /// </summary>
        public event Action<GameComponent> onChildComponentAdded;
        public event Action<GameComponent> onChildComponentRemoved;

        /// <summary>
        /// For an entity, its id on the map; for a component, its id within its owner.
        /// </summary>
        public uint EntityId { get; private set; }

        /// <summary>
        /// A null state is allowed for components that keep nothing in saves; they get their id
        /// when added through AddStatelessComponent.
        /// </summary>
        public GameEntity(GameEntityState state)
        {
            this.state = state;
            if (state != null)
            {
                EntityId = state.id;
                foreach (GameComponentState componentState in state.components)
                {
                    CacheComponent(componentState);
                }
            }
        }

        public IEnumerable<GameComponent> GetComponents()
        {
            return components.Values;
        }

        /// <summary>
        /// Every component that is a T (class or interface), in the order they were added.
        /// </summary>
        public T[] GetComponentsOfType<T>()
        {
            return components.Values.OfType<T>().ToArray();
        }

        /// <summary>
        /// The first component that is a T, or null.
        /// </summary>
        public T GetComponentOfType<T>()
        {
            return components.Values.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Null when there is no component with that id or it is not a T.
        /// </summary>
        public T GetComponentById<T>(uint id) where T : class
        {
            GameComponent component;
            if (!components.TryGetValue(id, out component))
            {
                return null;
            }
            return component as T;
        }

        /// <summary>
        /// Adds the state to this entity's state, so the component is saved, and builds the
        /// component. Returns null if the state could not build a component for this entity.
        /// </summary>
        public virtual GameComponent AddComponent(GameComponentState componentState)
        {
            state.AddComponentState(componentState);
            GameComponent component = CacheComponent(componentState);
            if (component != null)
            {
                onChildComponentAdded?.Invoke(component);
            }
            return component;
        }

        /// <summary>
        /// Adds a component that has no state: it lives only until the entity is rebuilt and is
        /// not saved.
        /// </summary>
        public void AddStatelessComponent(GameComponent component)
        {
            component.EntityId = state.NextComponentId();
            components[component.EntityId] = component;
            onChildComponentAdded?.Invoke(component);
        }

        /// <summary>
        /// Removes the component and its state, then tells listeners and the component itself.
        /// A component that is not (or no longer) on this entity is ignored.
        /// </summary>
        public void RemoveComponent(GameComponent component)
        {
            if (!components.Remove(component.EntityId))
            {
                return;
            }
            if (component.state != null)
            {
                state.components.Remove((GameComponentState)component.state);
            }
            onChildComponentRemoved?.Invoke(component);
            component.ComponentRemoved();
        }

        /// <summary>
        /// Called once the entity has left its manager. Components are told they are gone so they
        /// can drop their subscriptions; the state is left as it is, because a moved object is
        /// built again from the same state.
        /// </summary>
        public virtual void ObjectDestroyed()
        {
            foreach (GameComponent component in components.Values.ToArray())
            {
                component.ComponentRemoved();
            }
        }

        /// <summary>
        /// Builds the live component of a state that is already part of this entity's state.
        /// </summary>
        protected virtual GameComponent CacheComponent(GameComponentState componentState)
        {
            GameComponent component = componentState.CreateComponent(this);
            if (component != null)
            {
                components[component.EntityId] = component;
            }
            return component;
        }
    }
}
