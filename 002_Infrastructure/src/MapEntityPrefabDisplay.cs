using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Display definition showing an entity as one prefab (config key "prefab", looked up under
    /// Prefabs) at the entity's center plus the configured "prefabposition" offset, turned like the
    /// entity. The entity sits on the floor and gets a script.
    /// </summary>
    public class MapEntityPrefabDisplay : IEntityDisplayDefinition
    {
        protected MapEntityType type;
        protected ConfigEntity config;
        /// <summary>
        /// Subclasses may add a folder in front of the configured name; null when none is set.
        /// </summary>
        protected string prefabName;

        public MapEntityPrefabDisplay(MapEntityType type, ConfigEntity config)
        {
            this.type = type;
            this.config = config;
            prefabName = config.GetValueOrDefault<string>(ConfigConstants.PropertyPrefab, null);
            RelativePrefabPosition = ConfigUtils.ParseConfigValue(config, ConfigConstants.PropertyPrefabPosition, Vector3.zero);
        }

        public virtual string PlaceholderPrefabName => prefabName;

        public Vector3 RelativePrefabPosition { get; protected set; }

        public virtual bool IsNeedsScript => true;

        public virtual bool IsOnFloor => true;

        public virtual string GetPrefabName(IDisplayedEntity obj)
        {
            return prefabName;
        }

        /// <summary>
        /// Horizontal placement only; the floor height is added by MapEntityDisplayManager.
        /// </summary>
        public virtual Vector3 GetPrefabPosition(IDisplayedEntity obj)
        {
            return obj.CenterPosition.ToVector3() + RelativePrefabPosition;
        }

        public virtual Vector3 GetEulerAngles(IDisplayedEntity obj)
        {
            return obj.EulerAngles;
        }

        public virtual string GetObjectName(IDisplayedEntity obj)
        {
            return obj.GameObjectName;
        }

        public virtual IEntityDisplayDefinition GetActiveDisplay(IDisplayedEntity obj)
        {
            return this;
        }
    }
}
