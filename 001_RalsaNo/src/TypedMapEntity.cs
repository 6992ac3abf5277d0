/*
 * Base for map entities whose name, prefab, tags and display come from a type looked up by the
 * saved type id. The type is resolved once through the subclass's GetType and then cached. Typed
 * components can also be found by their config key, through a dictionary that is rebuilt lazily
 * whenever a new typed component is cached.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public abstract class TypedMapEntity : MapEntity, IHasType
    {
        protected MapEntityType _type;
        protected abstract MapEntityType GetType(int typeId);

        public override string Name => MapEntityType.Name;
        public override string DebugName => $"{MapEntityType.Key}-{EntityId}";
        public override string PrefabName => MapEntityType.PrefabName;
        public override Vector3 PrefabPosition => MapEntityType.PrefabPosition;
        public MapEntityType MapEntityType => _type ?? (_type = GetType(State.typeId));
        public TypeBase TypeBase => MapEntityType;
        public override HashSet<string> Tags => TypeBase.Tags;
        public override IEntityDisplayDefinition Display => MapEntityType.Display;
        protected State.TypedMapEntityState State => (State.TypedMapEntityState)state;

        protected Dictionary<string, TypedMapEntityComponent> instanceComponents = new Dictionary<string, TypedMapEntityComponent>();
        protected bool instanceComponentsDirty = true;

        protected TypedMapEntity(State.TypedMapEntityState state, MapInstance map) : base(state, map) {}

        /// <summary>
        /// Returns null for an unknown key; a component of another type under that key makes the
        /// cast throw.
        /// </summary>
        public T GetComponentByKey<T>(string key) where T: TypedMapEntityComponent
        {
            if (instanceComponentsDirty)
            {
                CacheKeyToCompDict();
            }
            return (T) instanceComponents.GetOrDefault(key, null);
        }

        protected override GameComponent CacheComponent(GameComponentState componentState)
        {
            if (componentState is State.TypedMapEntityComponentState)
            {
                instanceComponentsDirty = true;
            }
            return base.CacheComponent(componentState);
        }

        protected void CacheKeyToCompDict()
        {
            // Components without a key are skipped, and with duplicate keys the last one
            // enumerated wins. Entries are only added or overwritten here.
            foreach (var component in GetComponentsOfType<TypedMapEntityComponent>())
            {
                if (string.IsNullOrEmpty(component.Key)) continue;
                instanceComponents[component.Key] = component;
            }
            instanceComponentsDirty = false;
        }
    }
}
