/*
 * Reads raid definitions and threat-level time ranges from config. GenerateRaidPlan then turns
 * them into a randomized plan: threat levels are laid end to end in time, and each raid that
 * matches the difficulty gets a start time and a list of waves. A null config gives empty
 * definitions, so the generated plan has no raids or threat levels.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class RaidPlanDefs : ICreateFromConfig
    {
        public SingleRaidDef[] raidDefs;
        /// <summary>
        /// Ranges are given in cycles. GenerateRaidPlan converts them to seconds with
        /// GameConfig.CycleTimeInSeconds.
        /// </summary>
        public Dictionary<int, RangeValue> threatLevelTimes; //threatLevel: timeMin,timeMax

        public RaidPlanDefs(ConfigEntity config)
        {
            if (config == null)
            {
                raidDefs = new SingleRaidDef[0];
                threatLevelTimes = new Dictionary<int, RangeValue>();
                return;
            }
            raidDefs = config.ParseDictionary<ConfigEntity>("raids").Values.Select(x => new SingleRaidDef(x)).ToArray();
            threatLevelTimes = config.ParseDictionarySpecificKey<int, RangeValue>("threat-levels");
        }

        public MapRaidPlan.State GenerateRaidPlan(int difficulty)
        {
            MapRaidPlan.State mapPlan = new MapRaidPlan.State();
            int raidId = 1;
            float previousTime = 0;

            bool hasThreat = threatLevelTimes.Count > 0;
            float threatStart = 0;
            // Threat windows are placed back to back in the dictionary's enumeration order. For
            // example, with 60 seconds per cycle, draws of 2 and 3 cycles give the windows [0,
            // 120] and [120, 300].
            foreach (var threatLevelTime in threatLevelTimes)
            {
                mapPlan.threatLevels.Add(threatLevelTime.Key);
                var time = threatLevelTime.Value.GetRandomFloat() * GameConfig.CycleTimeInSeconds;
                mapPlan.threatLevelTiming.Add(new RangeValue(threatStart, threatStart + time));
                threatStart += time;
            }

            foreach (var raidDef in raidDefs)
            {
                // A null req-difficulty accepts every difficulty.
                var isInReqDifficulty = raidDef.reqDifficulty == null || raidDef.reqDifficulty.IsInRange(difficulty);
                if (!isInReqDifficulty)
                {
                    continue;
                }

                // In the threat branch this draw serves as a lerp factor across the window. For
                // example, a draw of 0.5 over [120, 300] gives 210.
                var time = raidDef.timeCycles.GetRandomFloat();
                var strength = raidDef.strength.GetRandomFloat();
                if (raidDef.threatTime >= 0)
                {
                    var threatLevelIndex = mapPlan.threatLevels.IndexOf(raidDef.threatTime);
                    if (!hasThreat || threatLevelIndex < 0)
                    {
                        Utils.LogException($"raidDef threattime doesn't exist:{raidDef.threatTime}, time: {time}, strength: {strength}");
                        // An unknown threat level is logged, and the raid is pushed far beyond any
                        // threat window instead of being dropped.
                        time = 100000000;
                    }
                    else
                    {
                        var threatLevelTime = mapPlan.threatLevelTiming[threatLevelIndex];
                        time = threatLevelTime.Lerp(time);
                        // With additive time, the raid's offset inside its window is added to the
                        // previous raid's time. Using 210 in [120, 300] after a raid at 50 gives
                        // 210 - 120 + 50 = 140.
                        if (raidDef.additiveTime)
                        {
                            time -= threatLevelTime.min;
                            time += previousTime;
                        }
                    }
                }
                else
                {
                    // Without a threat level, cycles become seconds. For example, 1.5 cycles at 60
                    // seconds is 90, and additive time after a raid at 200 gives 290.
                    time *= GameConfig.CycleTimeInSeconds;
                    if (raidDef.additiveTime)
                    {
                        time += previousTime;
                    }
                }

                // Only raids that pass the difficulty filter update this value, so an additive
                // raid chains from the previous included raid.
                previousTime = time;

                var waves = new List<PlannedWave.State>();
                // Waves are numbered from 1, and wave i starts (i - 1) * timeBetweenWaves cycles
                // after the raid. For example, 3 waves at 0.5 cycles with 60 seconds per cycle
                // start at 0, 30 and 60, and all share one strength draw.
                for (int i = 1; i <= raidDef.waves; i++)
                {
                    waves.Add(new PlannedWave.State(i, (i - 1) * raidDef.timeBetweenWaves * GameConfig.CycleTimeInSeconds, strength, raidDef.extraMapDifficulty));
                }


                // Ids count only included raids, so they run 1, 2, 3 without gaps for skipped
                // definitions.
                mapPlan.raids.Add(new PlannedRaid.State(raidId, time, waves));
                raidId++;
            }

            return mapPlan;
        }

        public class SingleRaidDef
        {
            public RangeValue strength;
            public int extraMapDifficulty;
            public int waves;
            public float timeBetweenWaves;
            public RangeValue timeCycles;
            public bool additiveTime;
            public int threatTime;
            public RangeValue reqDifficulty;

            /// <summary>
            /// strength and time are read with GetValue. Waves default to 1 and the wave gap to 0.5
            /// cycles. threat-time defaults to -1, which selects the plain cycle timing branch, and
            /// req-difficulty defaults to null, which accepts any difficulty.
            /// </summary>
            public SingleRaidDef(ConfigEntity config)
            {
                strength = config.GetValue<RangeValue>("strength");
                extraMapDifficulty = config.GetValueOrDefault<int>("extra-difficulty-level", 0);
                waves = config.GetValueOrDefault<int>("waves", 1);
                timeBetweenWaves = config.GetValueOrDefault<float>("time-between-waves", 0.5f);
                timeCycles = config.GetValue<RangeValue>("time");
                additiveTime = config.GetValueOrDefault<bool>("additive-time", false);
                threatTime = config.GetValueOrDefault<int>("threat-time", -1);
                reqDifficulty = config.GetValueOrDefault<RangeValue>("req-difficulty", null);
            }
        }
    }
}
