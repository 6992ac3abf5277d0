namespace RalsaNo
{
    /// <summary>
    /// This class contains constants that should be used instead of hard-coded strings
    /// This way, configuration will be easier to read and refactoring becomes less error prone
    /// </summary>
    public static class ConfigConstants
    {
        /// <summary> Constant for Ironman difficulty mode </summary>
        public const string DifficultyIronman = "ironman";
        /// <summary> Constant for Global Infestation difficulty mode </summary>
        public const string DifficultyGlobalInfestation = "global-difficulty-time";
        /// <summary> Constant for worker item/stat </summary>
        public const string ItemWorker = "worker";
        /// <summary> Constant for upgrade parts item/stat </summary>
        public const string ItemUpgradeParts = "upgradeparts";
        /// <summary> Constant for funds item/stat </summary>
        public const string ItemFunds = "funds";
        /// <summary> Constant for research item/stat </summary>
        public const string ItemResearchPoints = "research-points";
        /// <summary> Constant for fuel item/stat </summary>
        public const string ItemFuel = "fuel";
        /// <summary> Constant for player character unit </summary>
        public const string UnitPlayerCharacter = "player-character";

        /// <summary> Property constant for default values </summary>
        public static readonly string PropertyDefault = "default";
        /// <summary> Property constant for name values </summary>
        public static readonly string PropertyName = "name";
        /// <summary> Property constant for sprite values </summary>
        public static readonly string PropertySprite = "sprite";
        /// <summary> Property constant for position values </summary>
        public static readonly string PropertyPosition = "position";
        /// <summary> Property constant for tag values </summary>
        public static readonly string PropertyTag = "tag";
        /// <summary> Property constant for tags values </summary>
        public static readonly string PropertyTags = "tags";
        /// <summary> Property constant for object values </summary>
        public static readonly string PropertyMapObject = "object";
        /// <summary> Property constant for resource values </summary>
        public static readonly string PropertyMapResource = "resource";
        /// <summary> Property constant for class values </summary>
        public static readonly string PropertyClass = "class";
        /// <summary> Property constant for prefab values </summary>
        public static readonly string PropertyPrefab = "prefab";
        /// <summary> Property constant for prefabs values </summary>
        public static readonly string PropertyPrefabs = "prefabs";
        /// <summary> Property constant for texture values </summary>
        public static readonly string PropertyTexture = "texture";
        /// <summary> Property constant for normal map values </summary>
        public static readonly string PropertyNormal = "normal";
        /// <summary> Property constant for prefab position values </summary>
        public static readonly string PropertyPrefabPosition = "prefabposition";
        /// <summary> Property constant for time values </summary>
        public static readonly string PropertyTime = "time";
        /// <summary> Property constant for time-delta values </summary>
        public static readonly string PropertyTimeDelta = "time-delta";
        /// <summary> Property constant for produced values </summary>
        public static readonly string PropertyProducedItems = "produced";
        /// <summary> Property constant for costs values </summary>
        public static readonly string PropertyCosts = "costs";
        /// <summary> Property constant for assigned values </summary>
        public static readonly string PropertyAssigned = "assigned";
        /// <summary> Property constant for production reference values </summary>
        public static readonly string PropertyProductionReference = "production";
        /// <summary> Property constant for size values </summary>
        public static readonly string PropertySize = "size";
        /// <summary> Property constant for distance values </summary>
        public static readonly string PropertyDistance = "distance";
        /// <summary> Property constant for range values </summary>
        public static readonly string PropertyRange = "range";
        /// <summary> Property constant for deaggro-range values </summary>
        public static readonly string PropertyDeaggroRange = "deaggro-range";
        /// <summary> Property constant for visionrange values </summary>
        public static readonly string PropertyVisionRange = "visionrange";
        /// <summary> Property constant for startpoint values </summary>
        public static readonly string PropertyIsStartPoint = "startpoint";
        /// <summary> Property constant for baselimit values </summary>
        public static readonly string PropertyBaseLimit = "baselimit";
        /// <summary> Property constant for storage values </summary>
        public static readonly string PropertyStorage = "storage";
        /// <summary> Property constant for speed values </summary>
        public static readonly string PropertySpeed = "speed";
        /// <summary> Property constant for unit values </summary>
        public static readonly string PropertyUnit = "unit";
        /// <summary> Property constant for auto values </summary>
        public static readonly string PropertyAuto = "auto";
        /// <summary> Property constant for blockedby values </summary>
        public static readonly string PropertyBlockedBy = "blockedby";
        /// <summary> Property constant for health values </summary>
        public static readonly string PropertyHealth = "health";
        /// <summary> Property constant for cooldown values </summary>
        public static readonly string PropertyCooldown = "cooldown";
        /// <summary> Property constant for damage values </summary>
        public static readonly string PropertyDamage = "damage";
        /// <summary> Property constant for perishtime values </summary>
        public static readonly string PropertyOverflowPerishTime = "perishtime";
        /// <summary> Property constant for multi values </summary>
        public static readonly string PropertyMultiple = "multi";
        /// <summary> Property constant for components values </summary>
        public static readonly string PropertyComponents = "components";
        /// <summary> Property constant for building mode values </summary>
        public static readonly string PropertyBuildMode = "buildmode";
        /// <summary> Property constant for height values </summary>
        public static readonly string PropertyHeight = "height";
        /// <summary> Property constant for hidesfloor values </summary>
        public static readonly string PropertyHidesFloor = "hidesfloor";
        /// <summary> Property constant for priority values </summary>
        public static readonly string PropertyPriority = "priority";
        /// <summary> Property constant for minimum values </summary>
        public static readonly string PropertyMinimum = "min";
        /// <summary> Property constant for maximum values </summary>
        public static readonly string PropertyMaximum = "max";
        /// <summary> Property constant for allow values </summary>
        public static readonly string PropertyAllow = "allow";
        /// <summary> Property constant for exclude values </summary>
        public static readonly string PropertyExclude = "exclude";
        /// <summary> Property constant for snap to grid values </summary>
        public static readonly string PropertySnapToGrid = "snap";
        /// <summary> Property constant for rotation values </summary>
        public static readonly string PropertyRandomRotation = "random-rotation";
        /// <summary> Property constant for projectile position values </summary>
        public static readonly string ProjectilePosition = "projectile-pos";
        /// <summary> Property constant for projectile prefab values </summary>
        public static readonly string ProjectilePrefab = "projectile-prefab";
        /// <summary> Property constant for text values </summary>
        public static readonly string PropertyText = "text";
        /// <summary> Property constant for iscity values </summary>
        public static readonly string PropertyIsCity = "iscity";
        /// <summary> Property constant for order values </summary>
        public static readonly string PropertyOrder = "order";
        /// <summary> Property constant for category values </summary>
        public static readonly string PropertCategory = "category";
        /// <summary> Property constant for receiver tags values </summary>
        public static readonly string PropertyReceiverTags = "receiver-tags";
        /// <summary> Property constant for research required values </summary>
        public static readonly string PropertyResearchRequired = "research";
        /// <summary> Property constant for description values </summary>
        public static readonly string PropertyDescription = "desc";
        /// <summary> Property constant for amount values </summary>
        public static readonly string PropertyAmount = "amount";
        /// <summary> Property constant for items values </summary>
        public static readonly string PropertyItems = "items";
        /// <summary> Experience value of object </summary>
        public static readonly string PropertyExperienceValue = "exp";
        /// <summary> Perk required before this one </summary>
        public static readonly string PropertyPrereq = "prereq";
        /// <summary> Equipment slots added, by slot category key </summary>
        public static readonly string PropertyEquipmentSlots = "equipment-slots";
        /// <summary> Minimum player stat values, by stat key </summary>
        public static readonly string PropertyStatReqs = "stat-reqs";

        /// <summary> Map generation option for terrain </summary>
        public static readonly string MapGenTerrain = "terrain";
        /// <summary> Map generation option for edge terrain </summary>
        public static readonly string MapGenEdgeTerrain = "edgeterrain";
        /// <summary> Map generation option for "fill rest" terrain, applies to all tiles not explicitly defined </summary>
        public static readonly string MapGenRemainderTerrain = "remainderterrain";
        /// <summary> Map generation option for minimum distance an object can spawn away from the map edge </summary>
        public static readonly string MapGenMinEdgeDistance = "minedgedistance";
        /// <summary> Map generation option for list of terrains from center expanding outwards </summary>
        public static readonly string MapGenTerrainsFromCenterList = "terrainsfromcenter";
        /// <summary> Map generation option for amount of repetitions of culler pass </summary>
        public static readonly string MapGenTerrainsFromCenterListAmount = "amount";


        // Path constants

        public static readonly string PathDisplayHoverAppearTime = "display.hover.appeartime";
        /// <summary>
        /// Fade-in duration for the minimenu panels, read through PanelFadeTime and cached under
        /// index 2, so changing this path after the first read has no effect until the config is
        /// reset.
        /// </summary>
        public static readonly string PathDisplayPanelFadeTime = "display.panels.fadeintime";
        /// <summary>
        /// Read as an int by MinSavegameVersion even though that property is declared float, so the
        /// data file should hold a whole number here.
        /// </summary>
        public static readonly string PathMinCompatibleVersion = "config.minversion";

        /// <summary>
        /// Format string taking two arguments, for example
        /// string.Format(ConstructionPlaceholderIdFormat, 2, 3) gives "construction2x3"; the order
        /// of the two numbers matters to anything that looks the id up.
        /// </summary>
        public static readonly string ConstructionPlaceholderIdFormat = "construction{0}x{1}";

        /// <summary>
        /// Object ids as they appear in data files; renaming one here without renaming it in the
        /// data breaks every lookup that uses it.
        /// </summary>
        public static readonly string ObjectCommandCenter = "commandcenter";
        public static readonly string ObjectCityTile = "citytile";
        public static readonly string ObjectEnemyBlocker = "enemyblocker";
        /// <summary>
        /// The constant name and its string differ: ObjectCrossing maps to "railcrossing" and
        /// ObjectRails maps to "roadtile", so use the constant names and do not infer the data id
        /// from them.
        /// </summary>
        public static readonly string ObjectCrossing = "railcrossing";
        public static readonly string ObjectRails = "roadtile";
    }

    /// <summary>
    /// Class to trigger config autoload on game launch
    /// </summary>
    public class ConfigLoaderOnStart
    {
        /// <summary>
        /// AfterAssembliesLoaded runs before any scene loads, so the handler is registered before
        /// any code can raise onConfigRequired.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        private static void LoadOnStart()
        {
            // Subscribing with += means that if this ever runs twice the handler is attached
            // twice; it is harmless only because the handler's only side effect is a log line.
            Infrastructure.GameSpecificConnector.onConfigRequired +=
                CreateGameConfigIfNeeded;
        }

        /// <summary>
        /// Reading GameConfig.Config builds the singleton and loads every data file as a side
        /// effect, which is the real work here; the null check only decides whether to log.
        /// </summary>
        private static void CreateGameConfigIfNeeded() {
            if (GameConfig.Config == null) {
                UnityEngine.Debug.Log("Creating game config");
            }
        }
    }
}
