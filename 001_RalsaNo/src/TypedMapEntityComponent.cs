using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    /// <summary>
    /// Component of a map object or unit that comes from the entity's type: its state records the
    /// config path and key of the component in the type's config, so the component reads the same
    /// config again after a load. Components added at runtime (tasks) have neither.
    /// </summary>
    public class TypedMapEntityComponent : MapEntityComponent
    {
        public new TypedMapEntity MapEntity => (TypedMapEntity)entity;

        /// <summary>
        /// The component's key in its type's config; null for components without config or
        /// without state.
        /// </summary>
        public string Key => State?.key;

        /// <summary>
        /// The component's entry in the game config, looked up on every read from the path kept
        /// in the state (ReplaceData in some components changes that path).
        /// </summary>
        public ConfigEntity ComponentConfig => GameConfig.Config.GetChild(State.configPath);

        protected TypedMapEntityComponentState State => (TypedMapEntityComponentState)state;

        public TypedMapEntityComponent(TypedMapEntityComponentState state, MapEntity entity) : base(state, entity)
        {
        }
    }
}
