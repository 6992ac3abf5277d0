/*
 * Construction type component that stores the build-mode class name from its config, together with
 * the config itself, for later use.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ConstructionComponentBuildMode : TypeComponent
    {
        public string BuildModeClassName { get; protected set; }
        public ConfigEntity ComponentConfig { get; protected set; }

        protected ConstructionType ConstructionType => (ConstructionType)TypeEntity.Type;

        public ConstructionComponentBuildMode(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
        {
            // A non-construction type is only logged, and the component is still created.
            if (!(entity.Type is ConstructionType))
            {
                Debug.LogException(new LoggedException("ConstructionComponentBlocked did not receive a construction type but " + entity.Type.GetType().Name));
            }

            BuildModeClassName = componentConfig.GetValue<string>(ConfigConstants.PropertyBuildMode);
            ComponentConfig = componentConfig;
        }
    }
}
