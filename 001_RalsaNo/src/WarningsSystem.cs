/*
 * Tracks which of a fixed list of game warnings are currently active and publishes them in a
 * container that the warnings panel displays. The candidate list is built once in the constructor.
 * Simulate then polls each candidate every tick, adding newly active warnings to both the display
 * container and a hash set used for membership checks, and removing warnings that have cleared. A
 * newly active warning may also enqueue a player mission and announce itself with a splash or a
 * sound. Nothing is checked until a city map has been set, either at construction or later through
 * the cityMapSet event.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class WarningsSystem
    {
        #region Properties

        /// <summary>
        /// Exposes the container that Simulate edits; panels bind to it directly.
        /// </summary>
        public MyContainer<IIconTextSlabData> ActiveWarnings => activeWarningsContainer;

        #endregion

        #region Protected Fields

        protected ConstructionStorageSystem constructionStorage;
        protected GlobalStorageSystem globalStorage;
        protected EconomyBalanceSystem balanceSystem;

        protected MyContainer<IIconTextSlabData> activeWarningsContainer;
        protected List<IWarningData> warningCandidates;
        /// <summary>
        /// Mirrors the contents of activeWarningsContainer, so Simulate can test whether a warning
        /// is showing without searching the container.
        /// </summary>
        protected HashSet<IWarningData> activeWarnings;

        protected SystemsManager systemsManager;
        protected MapInstance cityMap;

        protected Color redBgColor;

        /// <summary>
        /// True until the first Simulate call that runs with a city map; warnings already active at
        /// that point are added silently.
        /// </summary>
        protected bool firstRun = true;

        #endregion

        public WarningsSystem(SystemsManager systemsManager)
        {
            this.systemsManager = systemsManager;

            if (systemsManager.MapManager.CityMap != null)
            {
                CityMapSet(systemsManager.MapManager.CityMap);
            }

            systemsManager.PubsubManager.cityMapSet += CityMapSet;
            globalStorage = systemsManager.GlobalStorageSystem;
            balanceSystem = systemsManager.EconomyBalanceSystem;
            activeWarningsContainer = new MyContainer<IIconTextSlabData>();
            activeWarnings = new HashSet<IWarningData>();
            redBgColor = GameConfig.Config.GetValue<Color>("display.warnings.critical-bg-color");
            // Built last because the candidates capture globalStorage, balanceSystem and
            // redBgColor, which must already be assigned.
            warningCandidates = GetWarningCandidates();
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Returning before the loop also leaves firstRun set, so the silent first pass happens
            // on the first tick after a map exists.
            if (cityMap == null)
            {
                return;
            }

            // New warnings are added in candidate order, so within one tick the list order follows
            // GetWarningCandidates.
            foreach (var warning in warningCandidates)
            {
                var shouldShow = warning.IsWarningActive();
                var isShowing = activeWarnings.Contains(warning);

                if (shouldShow && !isShowing)
                {
                    //these warnings got added/activated
                    activeWarningsContainer.Add(warning);
                    activeWarnings.Add(warning);

                    // If the warning requires a playermission to fix it beyond the player's current capacities, launch the mission.
                    // the playermission should still be warning checked to ensure that the warning still applies when the player actually gets there.
                    if (warning.MissionToLaunch != null)
                    {
                        // The mission is enqueued even on the first run, when splash and sound are
                        // suppressed.
                        SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission(warning.MissionToLaunch);
                    }

                    if (!firstRun)
                    {
                        if (warning.ShowSplash)
                        {
                            // Notification warnings such as upgrade-available get a notification
                            // splash, and the others get a warning splash; both use the same
                            // subtitle and the warning's sound.
                            if (warning.IsNotification)
                            {
                                SplashMessageSystem.Instance.ShowNotificationSplash(warning.GetDisplayText(),
                                    TextUtils.GetText("hud.warnings.subtitle"), warning.WarningSound);
                            }
                            else
                            {
                                SplashMessageSystem.Instance.ShowWarningSplash(warning.GetDisplayText(),
                                    TextUtils.GetText("hud.warnings.subtitle"), warning.WarningSound);
                            }
                        }
                        else
                        {
                            // Warnings without a splash still play their sound.
                            AudioManager.PlayClipAtCamera(warning.WarningSound);
                        }
                    }
                }

                if (!shouldShow && isShowing)
                {
                    //these warnings got disabled
                    activeWarningsContainer.Remove(warning);
                    // Removal mirrors adding, with no splash or sound when a warning clears.
                    activeWarnings.Remove(warning);
                }
            }

            firstRun = false;
        }

        protected void CityMapSet(MapInstance cityMap)
        {
            this.cityMap = cityMap;
        }

        protected List<IWarningData> GetWarningCandidates()
        {
            // Note: Sort order here is important - they're loosely sorted, the most
            // critical-seeming things should probably be at the top

            var warnings = new List<IWarningData>();

            // Population warning on the worker item type, set to blink on a red background to mark
            // it as critical.
            var globalPopulationWarning = new GlobalCapacityWarningData(globalStorage,
                TypesManager.GetByKeyWithNull<ItemType>("worker"), int.MaxValue,
                "populationlimit", "overpopulation", "warningicon_warning",  "warningicon_critical", "warning-critical");

            globalPopulationWarning.SetBlinking(true);
            globalPopulationWarning.SetBgColor(redBgColor);

            globalPopulationWarning.allowReached = false; // workers restore at a rate equal to the sick, so the population limit can be effectively reached (e.g. warning won't cover it)
            warnings.Add(globalPopulationWarning);

            // Dwindling stuff
            if (GameConfig.Config.HasPath("config.warnings.dwindlingstock"))
            {
                var dwindlingConfig = GameConfig.Config.GetChild("config.warnings.dwindlingstock");

                // Each child of the dwindlingstock section becomes one warning named by its key.
                // It can set a sprite, a blink flag, a background colour (transparent by default)
                // and a mission. Missing per-item limits default to -1 and float.MaxValue.
                foreach (var entry in dwindlingConfig.GetChildEntities())
                {
                    var id = entry.Key;
                    var iconName = entry.GetValueOrDefault<string>(ConfigConstants.PropertySprite, "warningicon_warning");
                    var blink = entry.GetValueOrDefault("blink", false);
                    var color = entry.GetValueOrDefault("bg-color", new Color(0,0,0,0));
                    var missionDef = entry.GetValueOrDefault("mission", (PlayerMissionType) null);

                    var itemConfigList = new List<DwindlingItemWarningData.DwindlingConfig>();
                    var items = entry.GetChild("items");

                    foreach (var itemEntry in items.GetChildEntities())
                    {
                        var itemConfig = new DwindlingItemWarningData.DwindlingConfig
                        {
                            itemType = TypesManager.GetByKeyWithNull<ItemType>(itemEntry.Key),
                            minTimeRemaining = itemEntry.GetValueOrDefault("min-time", -1f),
                            maxTimeRemaining = itemEntry.GetValueOrDefault("max-time", float.MaxValue)
                        };

                        itemConfigList.Add(itemConfig);
                    }

                    // The entry key is used both as the warning id and for a second constructor
                    // argument.
                    var dwindlingData = new DwindlingItemWarningData(globalStorage,
                        systemsManager.TotalInventory.TotalInventory, balanceSystem, id, itemConfigList, id, iconName, missionDef);

                    dwindlingData.SetBgColor(color);
                    dwindlingData.SetBlinking(blink);
                    warnings.Add(dwindlingData);
                }
            }

            // The three fixed warnings that follow are evaluated by the predicate methods at the
            // end of this class.
            var timeEndWarning = new GenericWarningData("time-ending",
                Utils.GetSprite("Sprites/UI", "warningicon_critical", false),
                TextUtils.GetText("hud.warnings.time-ending.text"),
                TextUtils.GetText("hud.warnings.time-ending.hover"),
                IsTimeToEndWarning, "warning-critical");

            timeEndWarning.SetBlinking(true);
            timeEndWarning.SetBgColor(redBgColor);
            warnings.Add(timeEndWarning);

            var tooHeavyWarning = new GenericWarningData("overweight",
                Utils.GetSprite("Sprites/UI", "warningicon_warning", false),
                TextUtils.GetText("hud.warnings.overweight.text"),
                TextUtils.GetText("hud.warnings.overweight.hover"),
                IsOverweightWarning, "warning-normal");

            tooHeavyWarning.SetBlinking(true);
            warnings.Add(tooHeavyWarning);

            var upgradesAvailable = new GenericWarningData("upgrade-available",
                Utils.GetSprite("Sprites/UI", "warningicon_upgradeavailable", false),
                TextUtils.GetText("hud.warnings.upgrade-available.text"),
                TextUtils.GetText("hud.warnings.upgrade-available.hover"),
                IsUpgradeAvailable, "warning-upgrade");
            // Marking it a notification makes Simulate show the notification splash instead of the
            // warning splash.
            upgradesAvailable.IsNotification = true;
            warnings.Add(upgradesAvailable);
            return warnings;
        }

        protected bool IsTimeToEndWarning(GenericWarningData w)
        {
            // Any link of the chain may be missing; any null means the warning is off.
            var enemySpawner = SystemsManager.Instance?.MapManager?.CityMap?.EnemySpawnSystem;

            if (enemySpawner == null)
            {
                return false;
            }

            return enemySpawner.IsExtremeThreat();
        }

        protected bool IsOverweightWarning(GenericWarningData w)
        {
            var takeoffManager = SystemsManager.Instance?.MapManager?.CityMap?.TakeoffManager;

            if (takeoffManager == null)
            {
                return false;
            }

            // The comparison is strict: a TotalWeight of 100 against a CarryWeight of 100 does not
            // warn.
            return takeoffManager.TotalWeight > takeoffManager.CarryWeight;
        }

        protected bool IsUpgradeAvailable(GenericWarningData w)
        {
            var skillsWindow = SystemsManager.Instance?.PanelManager?.SkillsWindow;

            if (skillsWindow == null)
            {
                return false;
            }

            // Off while the skills window does not exist; otherwise it follows whether an upgrade
            // can be bought.
            return skillsWindow.CanPurchaseUpgrade();
        }
    }
}
