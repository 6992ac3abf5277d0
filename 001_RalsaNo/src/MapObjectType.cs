/*
 * Describes a placeable map object loaded from "mapobjects" config: its grid footprint, snapping,
 * city flag, demolition and movement rules, weight and collider settings. Movement permission is
 * derived rather than stored. It first requires a construction type that builds this object, then
 * checks the stored flags, with the no-raid flag tested against the current raid state.
 * CreateObjectState turns the type into a fresh MapObjectState with a new object id. The icon and
 * description helpers combine construction data, component display data and the weight into UI
 * content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RalsaNo
{
    public class MapObjectType : MapEntityType
    {
        public GridPosition Size { get; private set; }
        public bool PlaceSnap { get; private set; }
        public bool IsCity { get; private set; }

        /// <summary>
        /// Build/spawn events "generated" by the mapgen prefab with a flag to ignore in the mapgen
        /// templates for instance shops and town centers
        /// </summary>
        public bool IgnoreInMapGenData { get; protected set; }

        public bool CanDemolish { get; protected set; }

        protected bool _canMoveAnyTime;
        protected bool _canMoveWhenNoRaid;

        /// <summary>
        /// GetConstruction searches all construction types on each access. An object that no
        /// construction builds can never move, whatever its config says.
        /// </summary>
        public bool CanMove => GetConstruction() != null && CanMoveSetting;

        public bool CanMoveWhenNoRaid => GetConstruction() != null && _canMoveWhenNoRaid;

        /// <summary>
        /// Example: with "canmove" false and "canmove-noraid" true, the object can move only while
        /// no raid is active or upcoming.
        /// </summary>
        protected bool CanMoveSetting => _canMoveAnyTime || (_canMoveWhenNoRaid && !GameUtils.IsRaidActiveOrUpcoming);

        /// <summary>
        /// Display only cannot be damaged and is not interactable, for instance traffic lights
        /// </summary>
        public bool IsDisplayOnly { get; protected set; }

        /// <summary>
        /// Ignore when AI buildings fill up the town. So citizens can stand here without being pushed away
        /// </summary>
        public bool IgnoreCitizens { get; protected set; }

        public float Weight { get; protected set; }
        public bool AddCollider { get; protected set; }

        protected override string TypeConfigKey => "mapobjects";

        public MapObjectType() : base()
        {
        }

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            Size = ConfigUtils.ParseConfigValue<GridPosition>(configEntity, ConfigConstants.PropertySize);
            PlaceSnap = configEntity.GetValueOrDefault(ConfigConstants.PropertySnapToGrid, true);
            IsCity = configEntity.GetValue<bool>(ConfigConstants.PropertyIsCity);
            IgnoreInMapGenData = configEntity.GetValueOrDefault("ignore-in-mapgen-data", false);
            CanDemolish = Config.GetValueOrDefault("demolish", false);
            _canMoveAnyTime = Config.GetValueOrDefault("canmove", false);
            _canMoveWhenNoRaid = Config.GetValueOrDefault("canmove-noraid", false);

            // Scales the minimap marker to the footprint, replacing the (1, 1) set during the base
            // load; e.g. a 2x3 size gives (2, 3).
            MinimapColorSize = new Vector2(Size.x, Size.y);
            IsDisplayOnly = Config.GetValueOrDefault("display-only", false);
            Weight = Config.GetValueOrDefault("weight", 0f);
            // The default is the inverse of IsCity, so non-city objects ignore citizens unless
            // config says otherwise; IsCity has to be read before this line.
            IgnoreCitizens = Config.GetValueOrDefault("ignore-citizens", !IsCity);
            AddCollider = Config.GetValueOrDefault("add-collider", false);
        }

        public virtual MapObjectState CreateObjectState(WorldPosition position, int rotation,
            IEnumerable<GameComponentState> additionalComponents = null)
        {
            // Without extra components, the instance states are used as returned; with them, both
            // sequences are joined into a new list.
            var componentStates = additionalComponents == null ? GetInstanceComponentStates() : GetInstanceComponentStates().Concat(additionalComponents).ToList();
            return new MapObjectState(GameUtils.GetNewObjectId(), Id, position, rotation, componentStates, true);
        }

        public ConstructionType GetConstruction()
        {
            // Matches by reference against this exact type instance and returns the first match,
            // or null when no construction builds it.
            return TypesManager.Instance.GetAllEntities<ConstructionType>().Where(x => x.ConstructedObject == this).FirstOrDefault();
        }

        public Sprite GetSmallIcon()
        {
            var construction = GetConstruction();
            if (construction == null)
            {
                // Use the build_<key> icon, fallback to the generic build icon
                return GameUtils.TryGetSmallIcon("build_" + Key, "Sprites/Construction");
            }
            else
            {
                // Use the construction's icon
                return GameUtils.TryGetSmallIcon(construction.Icon);
            }
        }

        public List<DisplayBuilderWidgetData> GetDisplayBuilderDescriptionData()
        {
            var def = new List<DisplayBuilderWidgetData>();

            def.AddText(Description);
            def.AddSeparator();

            def.AddRange(GetAllComponentsDisplayBuilderData());
            
            // Weight is shown only when it is positive, so zero-weight objects get no weight line.
            if (Weight > 0f)
                def.AddTextWithIcon(Weight.ToString(), Utils.GetSprite("Sprites/Ui", "icon_weight", false));

            return def;
        }
    }
}
