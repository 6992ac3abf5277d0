/*
 * Collects string constants shared across the game: literal English fallback texts, tags,
 * localization key patterns, folder paths, and prefab, material, icon, sound and animation
 * parameter names. It also holds hex colors, mission keys and an armor slot type. All of these are
 * const, so their values are inlined into callers at compile time and a change needs a rebuild of
 * those callers. Four properties at the end return localized headings looked up at run time
 * through TextUtils.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public static class TextConstants
    {
        /// <summary>
        /// The longer texts separate a heading from the body with a blank line ("\n\n").
        /// TempProductionTime has a {0} placeholder, so formatting it with "5s" gives "Production
        /// Time: 5s". TempEntityFilterBlockEnemy and TempBlockEnemy hold the same string, so a
        /// comparison against either matches both.
        /// </summary>
        public const string
            TempStringInventory = "inventory",
            TempStringContinuous = "Continuous",
            TempPlayerAttackTag = "player",
            TempEnemyAttackTag = "enemy",
            TempBlockEnemy = "block-enemy",
            TempBlockPlayerUnit = "block-unit",
            TempProductionTime = "Production Time: {0}",
            TempNew = "New",
            TempSelectProduction = "Select Production",
            TempSelectResearch = "Select Research",
            TempEntityFilterBlockEnemy = "block-enemy",
            TempEntityFilterBlockPlayer = "block-player",
            TempEntityFilterBlockTransporter = "block-transporter",

            TempPlayerDisabled = "Building Disabled\n\nThis building has been manually disabled and is not functioning.",
            TempUpkeepNotMet = "Insufficient Resources\n\nYou do not have enough resources to upkeep this building.",
            TempNoRawMaterials = "Insufficient Resources\n\nThis building is missing raw materials required for production.",
            TempNoDestination = "No Destination\n\nYou haven't set a destination importer that should receive resources from this harvester.\n\nSelect the harvester and click the truck button to set a destination.",
            TempOutputFull = "Output Full\n\nProduction can not proceed until produced resources are sent from the building.",
            TempNoPower = "Disconnected from Power Network\n\nBuilding has been disconnected from power network. Build tesla towers so that the building can receive power.";

        /// <summary>
        /// These are string.Format patterns for localization keys. Formatting KeyItemName with
        /// "wood" gives "items.wood.name", the same shape as the "items.all.name" key looked up in
        /// OutputSelectionUtils. KeyName and KeyDesc append ".name" or ".desc" to any prefix.
        /// KeyProductionName uses the same pattern as KeyItemName, so both resolve under "items".
        /// </summary>
        public const string KeyMapEntity = "{0}.{1}", // Type+Entity, Key
            KeyName = "{0}.name",
            KeyDesc = "{0}.desc",
            KeyMapEntityName = "{0}.{1}.name",
            KeyConstructionName = "mapobjects.{0}.name",
            KeyConstructionCategoryName = "objcategory.{0}.name",
            KeyResourceName = "resources.{0}.name",
            KeyItemName = "items.{0}.name",
            KeyProductionName = "items.{0}.name",
            KeyResearchName = "research.{0}.name",
            KeyKeyCode = "keymapping.keys.{0}",
            KeyMainButtonHover = "hud.buttons.{0}";

        /// <summary>
        /// The Dir values are folder paths passed with a file name to loaders. OutputSelectionUtils
        /// passes "Sprites/Items", the value of DirItemSprites, with "item_all" to
        /// ResourceLoader.GetResource. Several names share values: DirStatusEffectSprites matches
        /// DirAbilitySprites, DirGraphicEffects matches DirPrefabs, and IconNewConstructionGlobal
        /// matches IconNewConstruction. DirMarkerPrefabsFull spells out DirPrefabs plus "/" plus
        /// DirMarkerPrefabs, so changing either part means editing it too. The color codes use the
        /// "#RRGGBB" hex form. Mission keys must be referenced by their names exactly as spelled.
        /// </summary>
        public const string
            KeyWarningText = "hud.warnings.{0}.text", // Key
            KeyWarningHover = "hud.warnings.{0}.hover", // Key
            TagBlockLight = "moves-light",
            TagCancelEdge = "cancel-edge",
            DirCursorResource = "Textures/Cursors",
            DirPrefabs = "Prefabs",
            DirMarkerPrefabs = "Markers",
            DirMarkerPrefabsFull = "Prefabs/Markers",
            DirMapObjectPrefabs = "Prefabs/MapObjects",
            DirMinimapPrefabs = "Prefabs/Minimap",
            DirWallPrefabs = "Prefabs/MapObjects/Walls",
            DirUnitPrefabs = "Prefabs/Units",
            DirOtherPrefabs = "Prefabs/Other",
            DirEffectsPrefabs = "Prefabs/Effects",
            DirProjectilePrefabs = "Prefabs/Projectiles",
            DirGraphicEffects = "Prefabs",
            DirTerrainTextures = "Textures/Terrains",
            DirMapEntityTextures = "Textures/MapEntities",
            DirItemCartPrefabs = "Prefabs/CartItems",
            DirTutorialImages = "Textures/Tutorial",
            DirButtonSprites = "Sprites/Buttons",
            DirConstructionSprites = "Sprites/Construction",
            DirItemSprites = "Sprites/Items",
            DirAbilitySprites = "Sprites/Abilities",
            DirStatusEffectSprites = "Sprites/Abilities",
            DirUnitSprites = "Sprites/Units",
            DirSkillSprites = "Sprites/Perks",
            DirResearchSprites = "Sprites/Research",
            DirBuildingEffectSprites = "Sprites/Effects",
            DirMinimapIcons = "Sprites/Minimap",
            DirBiomeSprites = "Sprites/Biomes",
            DirPostProcessProfiles = "PostProcessing",
            DirMaterials = "Materials",
            DirUiWidgets = "Prefabs/UiWidgets",
            DirUiPrefabs = "Prefabs/UI",
            DirSlabPrefabs = "Prefabs/UI/Slabs",
            DirHoverWidgets = "Prefabs/UI/HoverWidgets",
            DirWarningSprites = "Sprites/UI",

            PrefabDisabledMarker = "DisabledIconPrefab",
            PrefabMapObjWarnings = "MapObjWarningsPrefab",
            PrefabBullet = "BulletPrefab",
            PrefabHealthBar = "HealthBarPrefab",
            PrefabDamageNumber = "DamageNumberPrefab",
            TeslaRayPrefab = "TeslaElectricityPrefab",
            PrefabRoadDirectionMarker = "RoadDirectionMarkerPrefab",
            PrefabSelectedUnitMarker = "SelectedUnitMarkerPrefab",
            PrefabTileHighlight = "TileHighlightPrefab",
            VisionPrefab = "VisionPrefab",
            PrefabInputSlot = "InputSlotPrefab",
            PrefabOutputSlot = "OutputSlotPrefab",

            PrefabUpkeepComponent = "SelectedWidgetUpkeep",
            PrefabStorageComponent = "SelectedWidgetStorage",
            PrefabProductionComponent = "SelectedWidgetProduction",
            PrefabResourceComponent = "SelectedWidgetResource",
            PrefabRuinsStoreComponent = "SelectedWidgetRuinsStore",
            PrefabInOutComponent = "SelectedWidgetInOut",
            PrefabResearchComponent = "SelectedWidgetResearch",
            PrefabShieldWinComponent = "SelectedWidgetShieldWin",
            PrefabLaunchComponent = "SelectedWidgetLaunchCity",
            PrefabStatsComponent = "SelectedWidgetStats",
            PrefabUpgradesComponent = "SelectedWidgetBuildingUpgradesPrefab",
            MaterialRangeDisplay = "RangeDisplayMaterial",
            ObjectCityLight = "lamppost",
            ObjectCityTile = "citytile",
            IconEffectImporter = "effect_importer",
            IconEffectProduction = "effect_production",
            IconEffectResearch = "effect_research",
            IconEffectUnitProduction = "effect_barracks",
            IconNewConstruction = "new_construction",
            IconNewConstructionCategory = "new_construction_category",
            IconNewConstructionGlobal = "new_construction",
            KeyEffectImporter = "importer",
            KeyEffectProduction = "production",
            KeyEffectResearch = "research",
            KeyEffectUnitProduction = "barracks",
            SoundEffectBuild = "place_building",
            SoundEffectError = "error",
            SoundEffectBuildingDestroyed = "destroy",
            SoundEffectTargetHit = "melee_hit",
            SoundEffectObjectiveComplete = "objective-complete",
            AnimationParamAttacking = "Attacking",
            AnimationParamPerformAttack = "AttackTrigger",
            AnimationParamFlying = "Flying",
            TextKeyImporterEffectHover = "effects.importer.hover",
            TextKeyProductionEffectHover = "effects.production.hover",
            TextKeyResearchEffectHover = "effects.research.hover",
            TextKeyUnitProductionEffectHover = "effects.barracks.hover",
            ColorCodeTextRed = "#E27D7F",
            ColorCodeTextGreen = "#7DE286",
            ColorCodeTextWhite = "#ffffff",
            ColorCodeOrange = "#FFD57E",
            MissionResearchScreen = "research-screen",
            MissionResearchSelected = "research-selected",
            MissionAttackWarning = "attack-warning",
            MissionTakingOff = "taking-off",
            MissionLowHealth = "low-health",
            MisisonGrabItems = "grab-items",
            MissionSkillsWindow = "infrastructure-window",
            MissiongDestinationSelect = "destination-select",
            MissionAssigningQuickbar = "quickbar",
            MissionMultipleProductions = "multiple-productions",
            MissionReorganizing = "reorganizing",
            MisisonMechDestroyed = "mechdestroyed",
            MissionCarryCapacity = "carrycapacity",
            MissionLowWorkers = "missing-workers"
            ;

        public const string SlotTypeArmor = "armor";


        /// <summary>
        /// These four are properties rather than constants because their text comes from a lookup;
        /// each read calls TextUtils.GetText again and nothing is cached.
        /// </summary>
        public static string Costs => TextUtils.GetText("general.costs");

        public static string Upkeep => TextUtils.GetText("widgets.upkeep.hover-title");

        public static string Production => TextUtils.GetText("general.production");

        public static string GlobalStorage => TextUtils.GetText("general.globalstorage");
    }
}
