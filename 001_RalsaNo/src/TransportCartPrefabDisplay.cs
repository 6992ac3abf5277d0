/*
 * Display definition for transport carts that takes its prefab name and a position offset from
 * configuration. The cart's prefab sits at its center plus that offset, takes the cart's own euler
 * angles, is always its own active display, and always sits on the floor and needs a script.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class TransportCartPrefabDisplay : IEntityDisplayDefinition
    {
        protected ConfigEntity config;
        protected string prefabName;

        public TransportCartPrefabDisplay(ConfigEntity config)
        {
            this.config = config;
            // The offset defaults to Vector3.zero when the config has no position property. The
            // prefab name is null when the property is missing.
            this.RelativePrefabPosition = ConfigUtils.ParseConfigValue(config,
                ConfigConstants.PropertyPrefabPosition, Vector3.zero);
            prefabName = config.GetValueOrDefault<string>(ConfigConstants.PropertyPrefab, null);
        }

        public virtual string GetPrefabName(IDisplayedEntity obj)
        {
            return prefabName;
        }

        public virtual Vector3 GetPrefabPosition(IDisplayedEntity obj)
        {
            // Example: an offset of (0, 0.5, 0) raises the prefab half a unit above the cart's
            // center. MapEntityDisplayManager then adds the floor height.
            return RelativePrefabPosition + obj.CenterPosition.ToVector3();
        }

        public virtual string GetObjectName(IDisplayedEntity obj)
        {
            return obj.GameObjectName;
        }

        public virtual Vector3 GetEulerAngles(IDisplayedEntity obj)
        {
            return obj.EulerAngles;
        }

        public virtual IEntityDisplayDefinition GetActiveDisplay(IDisplayedEntity obj)
        {
            // Always returns itself, so a cart never switches definitions.
            return this;
        }

        public string PlaceholderPrefabName => prefabName;
        public Vector3 RelativePrefabPosition { get; protected set; }
        public bool IsOnFloor => true;

        public virtual bool IsNeedsScript => true;
    }
}
