/*
 * Shared enums, string constants and contracts used across the game: input actions, stat keys,
 * camera tween data, and the entity display pipeline. An IDisplayedEntity exposes an
 * IEntityDisplayDefinition that computes prefab name, position, rotation and object name from that
 * entity, while an IDisplayInstance holds such values along with a position-change dispatcher.
 * Scripts on prefabs are initialised with the display instance and, for map entity scripts, the
 * entity too. Component state contracts at the end link saved component states to
 * RecreateFromState and to reference states.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;

namespace RalsaNo
{
    public enum IslandType
    {
        NA,
        Resource,
        Enemies,
        Empty
    }

    /// <summary>
    /// Member values are implicit, so inserting a new action before the end shifts the number of
    /// every later member.
    /// </summary>
    public enum KeyId
    {
        Right,
        Left,
        Up,
        Down,
        Sprint,
        ZoomIn,
        ZoomOut,
        Back,
        Cancel,
        Pause,
        Help,
        RotateRight,
        RotateLeft,
        Inventory,
        QuickSave,
        QuickLoad,

        TransferAll,
        Transfer10,

        Build,
        Bulldoze,
        Research,
        AddToQueue,

        ForceMove,
        Move,
        CancelCommands,

        Journal,
        Crafting,
        UsableStorage,
        Interact,        
        Skills,
        Gamepedia,
        StrategicView,
        CameraControlMode,
        EnableDisableBuilding,
        PickCarts,
        CopyBuilding,
        BuildRails
    }

    /// <summary>
    /// Selects whether a stat modifier multiplies or adds to its value.
    /// </summary>
    public enum StatFormulaType
    {
        Multiplier, 
        Additive
    }

    public interface IModifierInstance
    {
        bool IsGlobal { get; }
    }

    /// <summary>
    /// Start and end pairs for ground position, rotation and zoom, with tweenTime as the span over
    /// which they are tweened.
    /// </summary>
    public struct TweenData
    {
        // Position & Rotation
        public bool tweenPosition;

        public Vector3 startGroundPos;
        public Vector3 endGroundPos;

        public Vector3 startRotation;
        public Vector3 endRotation;

        // Zoom
        public float startZoom;
        public float endZoom;

        // Time
        public float tweenTime;
    }

    /// <summary>
    /// Keys that name stats and modifiers.
    /// </summary>
    public static class StatTextConstants
    {
        public const string StatDamage = "dmg";
        public const string StatChargeSpeed = "charge-speed";
        public const string StatCooldown = "cdn";
        public const string StatDamageReceived = "receive-dmg";
        public const string StatMaxHealth = "max-health";
        public const string StatRepairKitHealing = "repairkit-heal";
        public const string StatSelfRepair = "self-repair";

        public const string Speed = "speed";
        public const string ProductionSpeed = "prod-speed";
        public const string ProductionOutputAmount = "prod-outputamount";
        public const string ProductionInputAmount = "prod-inputamount";
        public const string UpkeepInputAmount = "upkeep-inputamount";
        public const string ManualGatheringAmount = "gatheramount";
        public const string LootDropAmount = "lootdrop";

        public const string StatCartSpeed = "cart-speed";
        public const string StatBuildingWeight = "building-weight";
        public const string StatCarryWeight = "carry-weight";

        public const string StatLaunchCosts = "launch-costs";

        /// <summary>
        /// Prefix constants are meant to have a specifier appended; note that the full keys
        /// prod-speed, prod-outputamount and prod-inputamount also start with prod-, while
        /// prodtype- does not.
        /// </summary>
        public const string PrefixProductionRecipeSpecifier = "prod-";
        public const string PrefixProductionTypeSpecifier = "prodtype-";
        public const string PrefixObjectTypeSpecifier = "objtype-";

        public const string PrefixLootTagSpecifier = "loot-";
        /// <summary>
        /// Unlike the other prefixes, this one has no trailing hyphen.
        /// </summary>
        public const string PrefixGlobalStorage = "global-storage";
    }

    public enum LightningBoltAnimationMode
    {
        None,
        Random,
        Loop,
        PingPong
    }

    /// <summary>
    /// Exposes its MonoBehaviour so callers can reach the Unity component behind the script.
    /// </summary>
    public interface IMapEntityScript
    {
        void Initialize(IDisplayInstance displayInstance, IDisplayedEntity entity);

        IMapEntity MapEntity { get; }
        MonoBehaviour MonoBehaviour { get; }
    }

    /// <summary>
    /// Gets only the display instance, with no entity.
    /// </summary>
    public interface IPrefabDisplayScript
    {
        void Initialize(IDisplayInstance displayInstance);
    }

    public interface IHasComplexHover
    {
        Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter { get; }
    }

    public interface IClickableMapScript
    {
        IMapEntity MapEntity { get; }
    }

    public interface IDisplayInstance
    {
        string PrefabName { get; }
        string ObjectName { get; }

        Vector3 PrefabPosition { get; }
        Vector3 EulerAngles { get; }

        IPositionChangeDispatcher PositionChangeDispatcher { get; }
    }

    public interface IDisplayedEntity
    {
        IEntityDisplayDefinition Display { get; }

        HashSet<string> Tags { get; }

        WorldPosition CenterPosition { get; }
        Vector3 EulerAngles { get; }

        string GameObjectName { get; }
    }

    /// <summary>
    /// Most members compute a value from the given entity, while RelativePrefabPosition,
    /// IsNeedsScript and IsOnFloor are fixed per definition; GetActiveDisplay returns the
    /// definition in effect for that entity.
    /// </summary>
    public interface IEntityDisplayDefinition
    {
        string PlaceholderPrefabName { get; }

        string GetPrefabName(IDisplayedEntity obj);

        Vector3 RelativePrefabPosition { get; }

        Vector3 GetPrefabPosition(IDisplayedEntity obj);

        Vector3 GetEulerAngles(IDisplayedEntity obj);

        string GetObjectName(IDisplayedEntity obj);

        bool IsNeedsScript { get; }

        bool IsOnFloor { get; }

        IEntityDisplayDefinition GetActiveDisplay(IDisplayedEntity obj);
    }

    public interface IEntityRandomTextureDisplay : IEntityDisplayDefinition
    {
        string GetTextureName(IDisplayedEntity obj);
    }

    public interface IGlobalStorage
    {
        IReadOnlyInventory GlobalStorage { get; }
    }

    public interface IHasItemType
    {
        ItemType ItemType { get; }
    }

    public interface IMapEntityManager
    {
        event Action<MapEntity> onEntityAdded;
        event Action<MapEntity> onEntityRemoved;
    }

    /// <summary>
    /// Costs and production use AccurateInventory, while the assigned amount is a plain Inventory.
    /// </summary>
    public interface IBalanceAffector
    {
        AccurateInventory GetRequiredCosts();

        AccurateInventory GetProduced();

        Inventory GetAssigned();
    }

    public interface IChargesManager
    {
        int GetCharges();

        /**
         * Takes away one charge, or does nothing if not any available.
         **/
        bool DecreaseCharge();
    }

    public interface IBuildLimitsComponent
    {
        /// <summary>
        /// CanBuild takes a rotation and explains a refusal through failMessage; IsValidTile has an
        /// overload without the message.
        /// </summary>
        bool CanBuild(MapInstance map, WorldPosition position, int rotation, out string failMessage);

        bool IsValidTile(MapInstance map, GridPosition pos, out string failMessage);
        bool IsValidTile(MapInstance map, GridPosition pos);
    }


    public interface IPositionChangeDispatcher
    {
        event Action onPositionChanged;
    }

    public interface IPositionChangeAndProvider : IPositionChangeDispatcher
    {
        Vector3 PrefabPosition { get; }
        Vector3 EulerAngles { get; }
    }

    /// <summary>
    /// Adds a grid position and the owning map object to a conveyor move node.
    /// </summary>
    public interface IInputOutputGraphNode : IConveyorMoveNode
    {
        GridPosition SrcDstPosition { get; }
        MapObject MapObject { get; }                
    }

    /// <summary>
    /// Recreates a live component from a typed state, or updates an existing component in place
    /// from one.
    /// </summary>
    public interface IMapEntityComponentFactory<T> where T : IGameComponentState
    {
        MapEntityComponent RecreateFromState(T state, MapEntity entity);

        void UpdateFromState(MapEntityComponent comp, T state);
    }

    public interface IMoveable
    {
        float Speed { get; }

        HashSet<string> BlockedByTags { get; }

        void SetPosition(WorldPosition pos);
    }

    /// <summary>
    /// CurrentVelocity is settable, while GetMoveDirection returns its direction as a
    /// WorldPosition.
    /// </summary>
    public interface IMoveTask : IUnitComponent
    {
        float MaxVelocity { get; }

        Vector2 CurrentVelocity { get; set; }

        WorldPosition GetMoveDirection();

        EntityFilterType BlockedTilesFilter { get; }
    }

    public interface IHasEffectIcons
    {
        IEnumerable<IIconTextSlabData> EffectIcons { get; }
    }

    public interface IHasRangeDisplay
    {
        float RangeDisplay { get; }
    }

    
    public interface IIconTextSlabData : IIdentifiable, IHasIcon
    {
        string GetDisplayText();

        string Hover { get; }
    }

    public interface IHeuristicCalculator
    {
        /// <summary>
        /// Integer estimate from source to dest.
        /// </summary>
        int GetHeuristic(GridPosition source, GridPosition dest);
    }

    public interface IWarningData : IIconTextSlabData
    {
        PlayerMissionType MissionToLaunch { get; }

        Color BgColor { get; }

        bool IsBlinking { get; }

        bool ShowSplash { get; }

        string WarningSound { get; }

        bool IsWarningActive();

        bool IsNotification { get; }
    }

    public interface IGamepediaEntry : IIdentifiable
    {
        string Name { get; }
        int Id { get; }

        bool ShowInGamepedia { get; }
        bool ShowAsNewInGamepedia { get; }

        void DoDisplay(DisplayBuilderScript displayBuilder);
    }

    /// <summary>
    /// Each saved component state can rebuild its live component on the given entity.
    /// </summary>
    public interface IMapEntityComponentState : IGameComponentState    
    {
        MapEntityComponent RecreateFromState(MapEntity entity);

        MapEntityComponentRefState GetEntityRef();
    }

    public interface IMapObjectComponentState : IMapEntityComponentState
    {
        MapObjectComponentRefState GetObjectRef();
    }

    public interface IUnitComponentState : IMapEntityComponentState
    {
        /// <summary>
        /// Unit states return the same MapObjectComponentRefState type as object states.
        /// </summary>
        MapObjectComponentRefState GetObjectRef();
    }
}
