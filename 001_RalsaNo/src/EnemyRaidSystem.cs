/*
 * Runs enemy raids on one map from a raid plan. It warns before planned raids, spawns their waves
 * when their time comes and tracks the spawned raids until all their units are gone. It also
 * drives the raid music, threat warnings and HUD markers. The serializable State keeps the plan,
 * the states of the active raids and the pending warning lead time. raidPlan and activeRaids are
 * runtime objects rebuilt from that state, the raids only on the first simulated tick. Simulate is
 * the per-tick entry point, and UnitRemoved, subscribed to unit removal, ends a raid once its last
 * unit is removed.
 */
using Infrastructure;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class EnemyRaidSystem
    {
        public int CurrentActiveWaves => activeRaids.Count;
        /// <summary>
        /// True while any spawned raid is alive or an upcoming-raid marker is still shown.
        /// </summary>
        public bool HasActiveRaidOrWarning => CurrentActiveWaves>0 || markerManager.HasUpcomingMarkers;
        public int CurrentThreatLevel => raidPlan.GetThreatLevel(Mathf.Max(0,timeManager.ThreatTime));  // on plan creation, threat time is negative so beginning is tutorial with 0 threat.
        
        private State state;
        private MapInstance map;
        private TimeManager timeManager;
        private MapRaidPlan raidPlan;
        private RangeValue incomingAttackWarningRange;
        private RaidSpawner raidSpawner;
        private ActiveRaidMarkerManager markerManager;
        /// <summary>
        /// Restored raids and markers are created on the first tick that gets past the early
        /// returns in Simulate, not in the constructor.
        /// </summary>
        private bool firstRun = true;
        private HashSet<ActiveRaid> activeRaids = new HashSet<ActiveRaid>();
        /// <summary>
        /// -1 means no level has been seen yet, which suppresses the threat-change warning on the
        /// first tick.
        /// </summary>
        private int prevThreatLevel = -1;
        private bool raidMusicActive = false;

        [Serializable]
        public class State
        {
            public MapRaidPlan.State raidPlan;
            public HashSet<ActiveRaid.State> activeRaids = new HashSet<ActiveRaid.State>();
            /// <summary>
            /// Warning lead time before a raid; -1 means none has been chosen yet, so a new random
            /// value from the configured range is drawn on the next check.
            /// </summary>
            public float nextWarnTimeBefore = -1;
        }

        public EnemyRaidSystem(State state, MapInstance map, TimeManager timeManager, BlockedTilesManager blockManager)
        {
            this.state = state;
            this.map = map;
            this.timeManager = timeManager;
            incomingAttackWarningRange = GameConfig.Config.GetValue<RangeValue>("config.incoming-attack-warn-time");
            raidSpawner = new RaidSpawner(map, blockManager);
            markerManager = new ActiveRaidMarkerManager();

            CacheRaidPlan(state.raidPlan);
            
            map.UnitsManager.onObjectRemoved += UnitRemoved;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // With no raid plan the system is idle, which is why FirstRunInit can use raidPlan
            // without a null check.
            if (raidPlan == null)
            {
                return;
            }

            float threatTime = timeManager.ThreatTime;

            // handle raid music
            if (raidMusicActive &&             // if the music  was on
                raidPlan.GetActiveRaids(threatTime).IsEmpty() &&  // and are not raids planned
                activeRaids.Count == 0)     // and no active raids are in progress
            {
                AudioManager.Instance.MusicManager.StopMusic("raid-music");      // stop the music
                raidMusicActive = false;

                AudioManager.Instance.MusicManager.PlayOnce("raid-end-stinger");   // but the victory stinger
            }

            if (TakeoffManager.IsCityInAir)
            {
                return;
            }

            // check if threat level has changed (indicating start of a new raid plan at the end of the takeoff)
            int newThreatLevel = CurrentThreatLevel;
            // Warns only when the previous level is above zero and differs from the new one; a
            // change from 2 to 3 shows the risk-increased splash.
            if (prevThreatLevel > 0 &&                      // not on init (when threatLevel is unknown)
                prevThreatLevel != newThreatLevel)          // has threat level changed?
            {
                string newThreatMessageText = TextUtils.GetText("hud.enemy-meter.threat-level." + newThreatLevel);
                SplashMessageSystem.Instance.ShowWarningSplash(TextUtils.GetText("hud.warnings.risk-increase.title"),
                                                               TextUtils.GetText("hud.warnings.risk-increase.text", newThreatMessageText),
                                                               "risk-increased");
            }
            prevThreatLevel = newThreatLevel;

            //mission
            if (raidPlan != null && IsExtremeThreat())
            {
                SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission("taking-off");
            }


            FirstRunInit();

            //Update red markers screen positions
            UpdateMarkers();

            CheckForRaidWarning(deltaTime, threatTime);
            CheckAndSpawnRaids(threatTime);
        }

        public void SpawnEnemyRaid(int difficultyLevel, int threatLevel, float extraValueMul = 1f, GridPosition spawnPoint = null, bool showWarning = false)
        {
            if (showWarning)
            {
                SplashMessageSystem.Instance.ShowWarningSplash(TextUtils.GetText("hud.warnings.raid-incoming.title"),
                                                               TextUtils.GetText("hud.warnings.raid-incoming.text"),
                                                               "raid-incoming");
            }
            // Both the persisted raid state and its runtime wrapper are registered, so the raid is
            // kept in the save and tracked until it is defeated.
            ActiveRaid.State raidState = raidSpawner.SpawnEnemyRaid(difficultyLevel, threatLevel, extraValueMul, spawnPoint);
            AddActiveRaid(raidState);

            if (!raidMusicActive)       // start the raid music if is not on yet
            {
                AudioManager.Instance.MusicManager.PlayLoop("raid-music");
                raidMusicActive = true;
            }

        }

        public void SetRaidPlan(MapRaidPlan.State raidPlanState)
        {
            state.raidPlan = raidPlanState;
            CacheRaidPlan(raidPlanState);
            // The old plan's upcoming markers are cleared; markers for the new plan appear as its
            // warnings are generated.
            markerManager.ClearUpcomingMarkers();
        }

        public bool IsExtremeThreat()
        {
            return raidPlan != null && raidPlan.IsExtremeThreat(timeManager.ThreatTime);
        }

        protected void CacheRaidPlan(MapRaidPlan.State raidPlanState)
        {
            // A null state leaves raidPlan as it was; with no saved plan at construction it stays
            // null and Simulate does nothing.
            if (raidPlanState == null)
            {
                return;
            }
            raidPlan = new MapRaidPlan(raidPlanState);
        }

        private void FirstRunInit()
        {
            if (!firstRun)
            {
                return;
            }
            firstRun = false;

            // Rebuilds the runtime raids and their markers from the saved states, then shows an
            // upcoming marker at each spawn position the plan already holds.
            foreach (ActiveRaid.State state in state.activeRaids)
            {
                CacheActiveRaid(state);
            }

            if (raidPlan != null)
            {
                foreach (var pos in raidPlan.PlannedPositions)
                {
                    markerManager.AddUpcomingMarker(pos);
                }
            }

            SystemsManager.Instance.Hud.AttackMeter.Initialize(timeManager,
                                                                raidPlan.Raids.Select(x => x.TimeInRaidPlan), 
                                                                raidPlan.EndTime,
                                                                SystemsManager.Instance.MapManager.MapNumber,
                                                                CurrentThreatLevel);
        }

        protected void AddActiveRaid(ActiveRaid.State raidState)
        {
            state.activeRaids.Add(raidState);
            CacheActiveRaid(raidState);
        }

        private void CacheActiveRaid(ActiveRaid.State raidState)
        {
            var activeRaid = new ActiveRaid(raidState, map);
            this.activeRaids.Add(activeRaid);
            markerManager.CreateActiveRaidMarker(activeRaid);
        }

        private void CheckForRaidWarning(float deltaTime, float timeInMap)
        {
            if (state.nextWarnTimeBefore < 0)
            {
                // The lead time is drawn once per warning and kept in state until that warning is
                // shown, so it stays fixed across ticks and saves.
                state.nextWarnTimeBefore = incomingAttackWarningRange.GetRandomFloat();
            }
            // Looks ahead by the lead time; at threat time 100 with a lead of 30, the plan is
            // asked about time 130.
            PlannedRaid nextWarningRaid = raidPlan.GetNextWarningRaid(timeInMap + state.nextWarnTimeBefore);
            if (nextWarningRaid != null)
            {
                GenerateNextWarning(nextWarningRaid);
            }
        }

        private void GenerateNextWarning(PlannedRaid plannedRaid)
        {
            SplashMessageSystem.Instance.ShowWarningSplash(TextUtils.GetText("hud.warnings.raid-preparing.title"),
                                                           TextUtils.GetText("hud.warnings.raid-preparing.text"),
                                                           "raid-preparing");

            // The random edge point is stored on the planned raid and its waves later spawn there,
            // so the warning marker shows where the raid will enter.
            GridPosition spawnPos = raidSpawner.GetRandomEdgeSpawnPoint();
            markerManager.AddUpcomingMarker(spawnPos);
            plannedRaid.SetSpawnPos(spawnPos);

            // Resetting to -1 makes the next warning draw a new lead time.
            state.nextWarnTimeBefore = -1;
            //mission
            SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission("attack-warning");
        }

        private void CheckAndSpawnRaids(float timeInMap)
        {
            // A copy is iterated because finished raids are removed from the plan inside the loop.
            foreach (PlannedRaid raid in raidPlan.GetActiveRaids(timeInMap).ToList())
            {
                PlannedWave plannedWave = raid.GetNextWaveIfTime(timeInMap);
                // Each wave that is due is spawned in the same tick, so a long frame does not skip
                // waves.
                while (plannedWave != null)
                {
                    // Difficulty is the map's base plus the wave's extra level, the wave's
                    // strength is passed as the extra value multiplier, and only wave 1 shows the
                    // incoming-raid splash.
                    SpawnEnemyRaid(map.GenParams.mapDifficulty + plannedWave.ExtraDifficultyLevel, raidPlan.GetThreatLevel(raid), plannedWave.EnemyStrength, raid.SpawnPos, plannedWave.WaveNum == 1);
                    raid.RemoveNextWave();

                    // log for analytics
                    AnalyticsManager.LogGenericEvent("Milestone:SpawnEnemyWave:Wave" + raid.RaidNum + "-" + plannedWave.WaveNum);

                    plannedWave = raid.GetNextWaveIfTime(timeInMap);
                }
                // Once a raid has no waves left, its upcoming marker and its plan entry are
                // dropped; its spawned units are still tracked through activeRaids.
                if (raid.RemainingWaves == 0)
                {
                    markerManager.RemoveUpcomingMarker(raid.SpawnPos);
                    raidPlan.RemoveRaid(raid);
                }
            }
        }

        protected void UnitRemoved(Unit unit)
        {
            // A copy is iterated because defeated raids are removed inside the loop. The unit is
            // offered to each raid. A raid whose unit count reaches zero is removed from both the
            // saved and the runtime sets, scored by its value and loses its marker.
            foreach (var raidEntry in activeRaids.ToArray())
            {
                raidEntry.RemoveUnit(unit);
                if (raidEntry.Units.Count == 0)
                {
                    raidEntry.RemoveStateFromSet(state.activeRaids);
                    activeRaids.Remove(raidEntry);
                    ScoreManager.Instance.RaidDefeated(raidEntry.Value);
                    markerManager.RemoveActiveRaid(raidEntry);
                }
            }
        }

        private void UpdateMarkers()
        {
            foreach (var activeRaid in activeRaids)
            {
                markerManager.UpdateMarkerPositions(activeRaid);
            }
            markerManager.UpdateUpcomingMarkers();
        }
    }
}
