/*
 * Abstract base for types of entities placed on the map. It reads shared presentation and gameplay
 * fields from the config entry once the base type has loaded. LoadFromConfig builds the optional
 * display first, because the prefab name and position take the display's values before the raw
 * prefab setting. GenerateDisplay instantiates the display class named in config, passing it this
 * type and the display config. GetDefaultDisplay is handed over as the fallback, and it picks a
 * prefab display depending on whether this is a map object type or a unit type.
 */
using System.Collections.Generic;
using Infrastructure;
using JetBrains.Annotations;
using UnityEngine;

namespace RalsaNo
{
    public abstract class MapEntityType : TypeBase
    {
        public string PrefabName { get; protected set; }
        public string MinimapColor { get; protected set; }
        public Vector2 MinimapColorSize { get; protected set; }
        public Sprite MinimapIcon { get; protected set; }
        public Vector3 PrefabPosition { get; protected set; }
        public float VisionRange { get; protected set; }
        public int ExpValue { get; protected set; }
        public HashSet<string> ModifierSpecifiers { get; protected set; }
        public string DeathPrefab { get; private set; }
        public string AppearPrefab { get; private set; }
        public string AppearSound { get; private set; }
        public float Height { get; protected set; }
        public IEntityDisplayDefinition Display { get; protected set; }

        protected MapEntityType()
        {
        }

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            // Display is built only when a "display" child exists; otherwise it stays null and the
            // prefab fields below come from the config's own prefab setting.
            ConfigEntity displayConfig = configEntity.HasChild("display") ? configEntity.GetChild("display", false) : null;
            if (displayConfig != null)
            {
                Display = GenerateDisplay(displayConfig);
            }

            MinimapColor = configEntity.GetValueOrDefault<string>("minimap-color");
            MinimapColorSize = Vector2.one;
            string iconName = configEntity.GetValueOrDefault<string>("minimap-icon");
            // A missing or empty icon name gives a null icon, and no resource lookup is attempted.
            MinimapIcon = string.IsNullOrEmpty(iconName) ? null : ResourceLoader<Sprite>.GetResource("Sprites/Minimap", iconName, false);

            // PrefabName and PrefabPosition come from the display or, without one, from the
            // "prefab" setting; types with neither keep null and a zero vector.
            if (Display != null || configEntity.HasPath(ConfigConstants.PropertyPrefab))
            {
                PrefabName = Display?.PlaceholderPrefabName ?? configEntity.GetValue<string>(ConfigConstants.PropertyPrefab);
                PrefabPosition = Display?.RelativePrefabPosition ?? ConfigUtils.ParseConfigValue(configEntity, ConfigConstants.PropertyPrefabPosition, Vector3.zero);
            }

            VisionRange = configEntity.GetValueOrDefault<float>(ConfigConstants.PropertyVisionRange);
            // Falls back to 3 when no "height" value is configured.
            Height = Config.GetValueOrDefault("height", 3f);

            ExpValue = configEntity.GetValueOrDefault(ConfigConstants.PropertyExperienceValue, 0);
            ModifierSpecifiers = ConfigUtils.ParseSet(configEntity, "modifier-specifiers");
            // Every type's specifier set also receives a tag built from its own key, e.g. a type
            // keyed "well" gains "objtype-well"; adding it again to the set has no effect.
            ModifierSpecifiers.Add("objtype-" + Key);

            DeathPrefab = configEntity.GetValueOrDefault<string>("deathprefab");
            AppearPrefab = configEntity.GetValueOrDefault<string>("appearprefab");
            AppearSound = configEntity.GetValueOrDefault<string>("appear-sound");
        }

        public virtual IEntityDisplayDefinition GenerateDisplay(ConfigEntity displayConfig)
        {
            if (displayConfig == null)
                return null;

            // When the display config names no class, the lookup name is the literal
            // "~~Default~~".
            string className = displayConfig.GetValueOrDefault(InfraConfigConstants.PropertyClass, "~~Default~~");

            // The constructor arguments are this type and the display config, so a display class
            // needs a constructor that takes that pair. The lambda only builds the default display
            // if it is invoked.
            return Utils.InstantiateByClass<IEntityDisplayDefinition>(
                className,
                typeof(IEntityDisplayDefinition),
                new object[] { this, displayConfig },
                () => GetDefaultDisplay(displayConfig),
                null
            );
        }

        /// <summary>
        /// Map object types are checked before unit types. Any other subclass that reaches this
        /// method throws a LoggedException, so such a subclass has to override this method or name
        /// a display class.
        /// </summary>
        [CanBeNull] protected virtual IEntityDisplayDefinition GetDefaultDisplay(ConfigEntity displayConfig)
        {
            if (this is MapObjectType mapObjectType) return new MapObjectPrefabDisplay(mapObjectType, displayConfig);
            if (this is UnitType unitType) return new UnitPrefabDisplay(unitType, displayConfig);

            throw new LoggedException("This is not mapobject or unit type so can't find default display");
        }
    }
}
