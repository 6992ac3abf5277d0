using UnityEngine;
using Infrastructure;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;

namespace RalsaNo
{
    /// <summary>
    /// This is the singleton class giving access to the configuration file data
    /// </summary>
    public class GameConfig : IGameConfig
    {
        /// <summary>
        /// Names of the data files loaded into the main config, resolved under each path in
        /// configPaths; a file added to the data folder is not read until it is listed here.
        /// </summary>
        private string[] configFiles = new string[] { "Config", "Display", "Audio",
            "MapObjects", "Resources", "MapSpawns", "DecoObjects", "Constructions",
            "Items", "Weapons", "Armor", "LootSets", "Productions", "Terrains",
            "MapGen", "Units", "EntityFilters", "ScriptPlayer", "Research",
            "ResearchGraph", "Biomes", "BiomeResources", "PlayerMissions",
            "CraftingCategories", "Crafting", "Difficulty", "Upgrades", "City",
            "StatModifiers", "PlayerStats", "PlayerPerks", "Milestones", "Abilities", "StatusEffects", "RuinsStore", "RuinsStoreCrafting" };

        /// <summary>
        /// Files loaded separately as text data and handed to TextsManager through
        /// ConfigManager.texts.
        /// </summary>
        private string[] textConfigFiles = new string[] { "Texts", "TutorialTexts", "NamePools" };

        /// <summary>
        /// Static so it outlives ResetConfig clearing the instance; null means only the base "Data"
        /// folder is used.
        /// </summary>
        private static IEnumerable<string> configPaths;

        /// <summary>
        /// Cached config values, keyed by value index
        /// </summary>
        Dictionary<int, object> cachedValues = new Dictionary<int, object>();

        /// <summary>
        /// Lazily creates the singleton and registers it with GameSpecificConnector so other code
        /// reaches the same instance. ResetConfig sets it back to null, so the next access rebuilds
        /// everything.
        /// </summary>
        private static GameConfig Instance {
            get {
                if (_instance == null) {
                    _instance = new GameConfig();
                    // Must stay in step with _instance, because ResetConfig clears both together.
                    GameSpecificConnector._gameConfig = _instance;
                    Debug.Log("Generated config instance");
                }

                return _instance;
            }
        }

        private ConfigManager _configManager;

        /// <summary> Instance of configuration file manager </summary>
        public ConfigManager ConfigManager {
            get {
                if (_configManager == null) {
                    // The files are loaded on the first access rather than in the constructor, so
                    // creating the instance is cheap until Config or Texts is read.
                    _configManager = new ConfigManager(configFiles, textConfigFiles, configPaths ?? new string[] { "Data" });
                }
                return _configManager;
            }
        }

        private TextsManager _textsManager;

        /// <summary> Instance of texts manager </summary>
        public TextsManager TextsManager {
            get {
                if (_textsManager == null) {
                    // Depends on ConfigManager, so the first access to Texts also triggers loading
                    // all config files.
                    _textsManager =
                        new TextsManager(ConfigManager.texts);
                }
                return _textsManager;
            }
        }

        /// <summary>
        /// Reset configuration data to force reload
        /// </summary>
        public static void ResetConfig(IEnumerable<string> paths = null) {
            // A null paths argument keeps the previous search paths, so a plain reset reloads the
            // same game modes instead of reverting to "Data" only.
            if (paths != null) {
                configPaths = paths;
            }

            // Dropping the instance also drops its cachedValues, so every cached setting is read
            // again from the new data.
            _instance = null;
            // Clears the connector's reference so it does not keep serving the discarded config.
            GameSpecificConnector._gameConfig = _instance;

            // Unload assets that are no longer referenced
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Reset configuration data to force reload
        /// </summary>
        public static void SetGameModes(IEnumerable<string> modes) {
            // The base "Data" folder always comes first and each mode adds a subfolder, so for
            // example modes ["ironman"] give paths "Data" and "Data/ironman" (with the platform
            // separator). An empty modes list gives just "Data".
            ResetConfig(new string[] { "Data" }.Concat(modes.Select(x => $"Data{Path.DirectorySeparatorChar}{x}")));
        }



        /// <summary>
        /// Only set through Instance and cleared by ResetConfig.
        /// </summary>
        private static GameConfig _instance;

        /// <summary> Instance of configuration file data </summary>
        public static ConfigEntity Config {
            get {
                // Accessing this property is what creates the singleton and loads the data if
                // neither has happened yet.
                return Instance.ConfigManager.config;
            }
        }

        /// <summary> Instance of texts data </summary>
        public static TextsManager Texts {
            get {
                return Instance.TextsManager;
            }
        }

        /// <summary>
        /// Instance int value of version
        /// </summary>
        public int VersionBuildNumberInstance { get { return VersionBuildNumber; } }

        /// <summary>
        /// The build number, which is the last number in the version number
        /// </summary>
        public static int VersionBuildNumber {
            get {
                // The last dot-separated part is taken, so "1.4.217" gives 217, and a version with
                // no dot is parsed whole.
                string[] versionParts = VersionNumber.Split('.');
                return Utils.ParseInt(versionParts[versionParts.Length - 1]);
            }
        }

        private static string _versionNumber;
        /// <summary>
        /// Version number of this build
        /// </summary>
        public static string VersionNumber {
            get {
                // Cached in a static field that ResetConfig does not clear, so the build number
                // resource is read once per run.
                return _versionNumber ?? (_versionNumber = GetBuildVersionNumber());
            }
        }

        /// <summary> Time mouse needs to hover before element info appears </summary>
        public static float HoverAppearTime { get { return Instance.GetConfigCachedValue<float>(1, Config, ConfigConstants.PathDisplayHoverAppearTime); } }

        /// <summary> Time the minimenu panels take to fade in/out </summary>
        public static float PanelFadeTime { get { return Instance.GetConfigCachedValue<float>(2, Config, ConfigConstants.PathDisplayPanelFadeTime); } }

        /// <summary> Minimum version savegames need to be to be compatible with this build </summary>
        public static float MinSavegameVersion { get { return Instance.GetConfigCachedValue<int>(3, Config, ConfigConstants.PathMinCompatibleVersion); } }

        /// <summary>
        /// Cached travel speed of the player on normal ground
        /// </summary>
        public static float PlayerBaseSpeed { get { return Instance.GetConfigCachedValue<float>(6, Config, "config.player.basespeed"); } }

        /// <summary>
        /// Multiplier on stock price to sell to supplyship
        /// </summary>
        public static float SellPriceMul { get { return Instance.GetConfigCachedValue<float>(7, Config, "config.economy.sellprice"); } }

        /// <summary>
        /// Multiplier on stock price to buy from supplyship
        /// </summary>
        public static float BuyPriceMul { get { return Instance.GetConfigCachedValue<float>(8, Config, "config.economy.buyprice"); } }

        /// <summary>
        /// Multiplier on stock needed amount when calculating trade infoo
        /// </summary>
        public static float NeededPriceMul { get { return Instance.GetConfigCachedValue<float>(9, Config, "config.economy.needprice"); } }

        /// <summary>
        /// Production multiplier when calculating production price value 
        /// </summary>
        public static float ProducedPriceMul { get { return Instance.GetConfigCachedValue<float>(10, Config, "config.economy.producedprice"); } }

        /// <summary>
        /// Mutliplier for calculation price of machines being utilized
        /// </summary>
        public static float PriceCalcProductionMul { get { return Instance.GetConfigCachedValue<float>(11, Config, "config.economy.productionprice"); } }

        /// <summary>
        /// Minimum tile distance needed to spawn trade post
        /// </summary>
        public static int MinSettlementDistance { get { return Instance.GetConfigCachedValue<int>(12, Config, "config.procgen.minsettlementdistance"); } }

        /// <summary>
        /// The distance from base where the ressource will be used as reference
        /// </summary>
        public static int ResourceRangeFromBase { get { return Instance.GetConfigCachedValue<int>(13, Config, "config.resourcerange"); } }

        /// <summary>
        /// The amout of in game seconds in a minute, used for time scaling
        /// </summary>
        public static float TimePerMinute { get { return Instance.GetConfigCachedValue<float>(14, Config, "config.timeperminute"); } }

        /// <summary>
        /// The duration in seconds of the main system ticks CycleTime
        /// </summary>
        public static float CycleTimeInSeconds { get { return Instance.GetConfigCachedValue<float>(15, Config, "config.economy.economyticktime"); } }

        /// <summary>
        /// Flat distance the minimap reveals from the player
        /// </summary>
        public static GridPosition MinimapScoutDistance { get { return Instance.GetConfigCachedValue<GridPosition>(16, Config, "config.minimap.scoutdistance"); } }


        /// <summary> Upper bound of items AI factories actually aim for </summary>
        public static int ProductionInputCapacity { get { return Instance.GetConfigCachedValue<int>(18, Config, "config.economy.productioninputcapacity"); } }

        /// <summary> If ProductionInputCapacity is absolute or a percentage of recipe stock amount </summary>
        public static bool ProductionInputAbsolute { get { return Instance.GetConfigCachedValue<bool, string>(23, Config, "config.economy.productioninputmethod", (x) => { return x == "absolute"; }); } }

        /// <summary> Damage number start height above target </summary>
        public static float DamageNumberHeight { get { return Instance.GetConfigCachedValue<float>(25, Config, "display.damage-display.start-height"); } }
        /// <summary> Damage number horizontal speed </summary>
        public static float DamageNumberSpeedX { get { return Instance.GetConfigCachedValue<float>(26, Config, "display.damage-display.speed-x"); } }
        /// <summary> Damage number upwards speed at spawn </summary>
        public static float DamageNumberStartSpeedY { get { return Instance.GetConfigCachedValue<float>(27, Config, "display.damage-display.start-speed-y"); } }
        /// <summary> Damage number gravity </summary>
        public static float DamageNumberGravity { get { return Instance.GetConfigCachedValue<float>(28, Config, "display.damage-display.gravity"); } }

        /// <summary>
        /// Cache index 29. Every cached property needs an index that is unique in cachedValues, or
        /// it returns another setting's value or fails the cast.
        /// </summary>
        public static float OverheatClearTime { get { return Instance.GetConfigCachedValue<float>(29, Config, "config.mech.overheating.overheat-clear-time"); } }

        /// <summary>
        /// Cache index 30, read from the same overheating section as index 29.
        /// </summary>
        public static float HeatNoUseBeforeDrop { get { return Instance.GetConfigCachedValue<float>(30, Config, "config.mech.overheating.no-use-timeout"); } }

        /// <summary> Extra range before mech actually aims at target </summary>
        public static float EnemyProjectileExtraRange { get { return Instance.GetConfigCachedValue<float>(31, Config, "config.combat.enemy-projectile-extra-range"); } }

        /// <summary>
        /// Feedback URL from the config
        /// The only value that needs to be inserted is build version number
        /// </summary>
        public static string FeedbackUrl => string.Format(Config.GetValue<string>("config.feedbackurl"), VersionBuildNumber);

        /// <summary>
        /// Gets version number of bundled BuildNumber resource
        /// </summary>
        public static string GetBuildVersionNumber() {
            // Throws a NullReferenceException if the Data/BuildNumber text asset is missing from
            // Resources. Trim removes trailing newlines so the last version part still parses.
            return Resources.Load<TextAsset>("Data/BuildNumber").ToString().Trim();
        }

        /// <summary>
        /// Gets a value from the config that is cached and not likely to be changed
        /// Caches reasult
        /// </summary>
        /// <typeparam name="T">Expected return type</typeparam>
        /// <param name="valueIndex">For performance reasons, choose a number that is not duplicate or have value type be the same as duplicated number</param>
        /// <param name="config">Config to get value from, uncached, on first invoke</param>
        /// <param name="valuePath">Path to get value from, uncached, on first invoke</param>
        /// <returns>Value found on valuePath</returns>
        private T GetConfigCachedValue<T>(int valueIndex, ConfigEntity config, string valuePath) {
            // Only the first call per index reads config and path; later calls return the cached
            // value even if a different config or path is passed with the same index.
            if (!cachedValues.ContainsKey(valueIndex)) {
                object value = config.GetValue<object>(valuePath);
                // The value is converted to T once, when it is stored, so later calls only need a
                // cast.
                cachedValues[valueIndex] = value.ParseConfigValue<T>();
            }

            // The cast fails when another property stored a different type under the same index.
            // Then the error is logged and default(T) is returned, and it keeps happening on every
            // call because the cache is never overwritten.
            try {
                return (T)cachedValues[valueIndex];
            } catch (Exception e) {
                Debug.LogError("Error getting config cached value " + valuePath);
                Debug.LogException(e);

                return default;
            }
        }

        /// <summary>
        /// Gets a value from the config that is cached and not likely to be changed
        /// Caches reasult
        /// </summary>
        /// <typeparam name="T">Expected return type</typeparam>
        /// <param name="valueIndex">For performance reasons, choose a number that is not duplicate or have value type be the same as duplicated number</param>
        /// <param name="config">Config to get value from, uncached, on first invoke</param>
        /// <param name="valuePath">Path to get value from, uncached, on first invoke</param>
        /// <returns>Value found on valuePath</returns>
        private T GetConfigCachedValue<T,O>(int valueIndex, ConfigEntity config, string valuePath, Func<O, T> convertToVal) {
            // Shares cachedValues with the other overloads, so its index must not collide with
            // theirs either.
            if (!cachedValues.ContainsKey(valueIndex)) {
                object value = config.GetValue<object>(valuePath);
                // The raw value is parsed as O and then converted, so the stored entry has type T.
                // For example index 23 parses a string and stores true only when it equals
                // "absolute".
                cachedValues[valueIndex] = convertToVal(value.ParseConfigValue<O>());
            }

            // Same failure handling as the single-type overload: the cast error is logged and
            // default(T) is returned.
            try {
                return (T)cachedValues[valueIndex];
            } catch (Exception e) {
                Debug.LogError("Error getting config cached value " + valuePath);
                Debug.LogException(e);

                return default;
            }
        }

        /// <summary>
        /// Gets a value that is cached and not likely to be changed
        /// Caches reasult
        /// </summary>
        /// <typeparam name="T">Expected return type</typeparam>
        /// <param name="valueIndex">For performance reasons, choose a number that is not duplicate or have value type be the same as duplicated number</param>
        /// <param name="getter">Getter to return value, uncached, on first invoke</param>
        /// <returns>Value found on valuePath</returns>
        private T GetConfigCachedValue<T>(int valueIndex, Func<T> getter) {
            // The getter runs only on the first call for this index; an exception it throws goes
            // to the caller and caches nothing, so the next call tries again.
            if (!cachedValues.ContainsKey(valueIndex)) {
                cachedValues[valueIndex] = getter();
            }

            // A log here means the index is being reused by a value of a different type.
            try {
                return (T)cachedValues[valueIndex];
            } catch (Exception e) {
                Debug.LogError($"Error getting config cached value index {valueIndex}");
                Debug.LogException(e);

                return default;
            }
        }
    }
}
