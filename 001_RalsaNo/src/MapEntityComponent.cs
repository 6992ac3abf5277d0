/*
 * Base for components attached to a MapEntity, exposing the entity, its map and the typed state.
 * Its ref states pair this component's id with the owning entity's id. The entity ref also records
 * the entity class, so the owner can be found again later.
 */
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class MapEntityComponent : GameComponent, IMapEntityComponent
    {
        public MapEntityComponent ThisMapEntity => this;
        public MapEntity MapEntity => (MapEntity)entity;
        public MapInstance Map => MapEntity.MapInstance;

        protected MapEntityComponentState MapCompState => (MapEntityComponentState)state;

        public MapEntityComponent(MapEntityComponentState state, MapEntity obj) : base(state, obj)
        {
        }

        public virtual void InitAfterCaching()
        {

        }

        public MapObjectComponentRefState GetObjectRef()
        {
            return new MapObjectComponentRefState(EntityId, this.MapEntity.EntityId);
        }

        public MapEntityComponentRefState GetEntityRef()
        {
            return new MapEntityComponentRefState(EntityId, this.MapEntity.EntityId, GameUtils.GetMapEntityClassFromObj(this.MapEntity));
        }

        /// <summary>
        /// Explicit interface member that exposes the base component id.
        /// </summary>
        uint IMapEntityComponent.EntityId => base.EntityId;
    }
}
