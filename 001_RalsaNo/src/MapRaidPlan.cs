/*
 * Holds a map's raid schedule: timed raids, each with timed waves, plus threat levels over time
 * windows. MapRaidPlan, PlannedRaid and PlannedWave each wrap a serializable State and read their
 * values from it, so changes made through SetSpawnPos, RemoveRaid and RemoveNextWave persist in
 * the stored state. A caller asks for the next raid that needs a warning and gives it a spawn
 * position. It then pulls that raid's waves as their times pass and removes each one; wave times
 * are offsets from their raid's time.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapRaidPlan
    {
        [System.Serializable]
        public class State
        {
            public List<PlannedRaid.State> raids = new List<PlannedRaid.State>();
            /// <summary>
            /// threatLevelTiming[i] is the time window of threatLevels[i]. Both lists must be
            /// non-empty and of equal length for the constructor, GetThreatLevel and
            /// GetDebugString.
            /// </summary>
            public List<RangeValue> threatLevelTiming = new List<RangeValue>();
            public List<int> threatLevels = new List<int>();
        }

        private State state;

        private List<PlannedRaid> raids;
        public IEnumerable<PlannedRaid> Raids => raids;

        private float extremeRiskStartTime;

        public List<GridPosition> PlannedPositions => raids.Where(x => x.SpawnPos != null).Select(x => x.SpawnPos).ToList();
        public float EndTime => extremeRiskStartTime;

        public MapRaidPlan(State state)
        {
            this.state = state;
            var lastTiming = state.threatLevelTiming[state.threatLevelTiming.Count - 1];
            bool endsInExtremeThreat = state.threatLevels[state.threatLevels.Count - 1] == NumericConstants.ExtremeThreatLevel;
            // The plan ends at the start of the last window if that window is the extreme threat
            // level, otherwise at its end: a last window of 600–900 gives 600 when extreme and 900
            // otherwise.
            extremeRiskStartTime = endsInExtremeThreat ? lastTiming.min : lastTiming.max;

            // Sorted by raid time so that the first raid without a spawn position is the earliest
            // one; state.raids keeps its stored order.
            raids = state.raids.Select(x => new PlannedRaid(x)).OrderBy(x => x.TimeInRaidPlan).ToList();
        }

        public PlannedRaid GetNextWarningRaid(float timeInRaidPlan)
        {
            // Only the earliest raid without a spawn position is considered, and only once the
            // time is strictly past its time. SetSpawnPos then takes it out of this search.
            var nextRaid = raids.FirstOrDefault(x => x.SpawnPos == null);
            if (nextRaid == null)
            {
                return null;
            }

            var nextRaidTime = nextRaid.TimeInRaidPlan;
            if (timeInRaidPlan > nextRaidTime)
            {
                return nextRaid;
            }

            return null;
        }

        public IEnumerable<PlannedRaid> GetActiveRaids(float timeInRaidPlan)
        {
            // A deferred query over the live list, so calling RemoveRaid while enumerating the
            // result throws; copy the result first.
            return raids.Where(x => x.TimeInRaidPlan <= timeInRaidPlan);
        }

        public void RemoveRaid(PlannedRaid raid)
        {
            raids.Remove(raid);
            // Works because PlannedRaid holds the same State object that sits in state.raids, and
            // State compares by reference.
            state.raids.Remove(raid.GetState());
        }

        public bool IsExtremeThreat(float timeInRaidPlan)
        {
            return extremeRiskStartTime <= timeInRaidPlan;
        }

        public string GetDebugString()
        {
            MyStringBuilder stringBuilder = new MyStringBuilder();
            stringBuilder.AddTextNextLine("Total Time: " + extremeRiskStartTime);
            for (int i = 0; i < state.threatLevels.Count; i++)
            {
                stringBuilder.AddTextNextLine($"Threat level {state.threatLevels[i]} - {state.threatLevelTiming[i]}");
            }
            stringBuilder.AddTextNextParagraph();
            foreach (var raid in raids)
            {
                stringBuilder.AddTextNextLine($"Raid {raid.RaidNum}: {raid.TimeInRaidPlan}");
            }
            
            return stringBuilder.ToString();
        }

        public int GetThreatLevel(float timeInRaidPlan)
        {
            // Uses the first window that contains the time, and a time outside every window falls
            // back to the last level. With windows 0–100 and 100–200 and levels 1 and 2, time 250
            // gives 2.
            var threatTiming = state.threatLevelTiming.FindIndex((x) => x.IsInRange(timeInRaidPlan));
            if (threatTiming < 0)
            {
                return state.threatLevels[state.threatLevels.Count - 1];
            }
            
            return state.threatLevels[threatTiming];
        }
        
        public int GetThreatLevel(PlannedRaid raid)
        {
            return GetThreatLevel(raid.TimeInRaidPlan);
        }
    }

    public class PlannedRaid
    {
        [System.Serializable]
        public class State
        {
            /// <summary>
            /// Absolute time within the plan; the waves' times are offsets from it.
            /// </summary>
            public float timeInRaidPlan;
            public int raidNum;
            public List<PlannedWave.State> waves;
            public GridPosition spawnPos;

            public State(int raidNum, float timeInRaidPlan, List<PlannedWave.State> waves)
            {
                this.raidNum = raidNum;
                this.timeInRaidPlan = timeInRaidPlan;
                this.waves = waves;

                spawnPos = null;
            }
        }

        private State state;
        private List<PlannedWave> waves;

        public float TimeInRaidPlan => state.timeInRaidPlan;
        public int RaidNum => state.raidNum;
        public GridPosition SpawnPos => state.spawnPos;
        public int RemainingWaves => waves.Count;

        public PlannedRaid(State state)
        {
            this.state = state;
            this.waves = state.waves.Select(x => new PlannedWave(x)).OrderBy(x => x.TimeInRaid).ToList();
        }

        public PlannedWave GetNextWaveIfTime(float timeInRaidPlan)
        {
            if (waves.Count == 0)
            {
                return null;
            }

            // A raid at 300 whose first wave sits at 20 returns that wave once the time passes
            // 320.
            var nextWaveTime = waves.First().TimeInRaid + state.timeInRaidPlan;
            if (timeInRaidPlan > nextWaveTime)
            {
                return waves.First();
            }

            return null;
        }

        public void RemoveNextWave()
        {
            // Drops the head of both lists, which stay in step only while state.waves is stored in
            // ascending TimeInRaid order, matching the sorted copy.
            waves.RemoveAt(0);
            state.waves.RemoveAt(0);
        }

        public void SetSpawnPos(GridPosition spawnPos)
        {
            // Setting a position makes GetNextWarningRaid skip this raid and adds it to
            // PlannedPositions.
            state.spawnPos = spawnPos;
        }

        public State GetState()
        {
            return state;
        }
    }

    public class PlannedWave
    {
        [System.Serializable]
        public class State
        {
            public int waveNum;
            public float timeInRaid;
            public float enemyStrength;
            public int extraMapDifficulty;

            public State(int waveNum, float timeInRaid, float enemyStrength, int extraMapDifficulty)
            {
                this.waveNum = waveNum;
                this.timeInRaid = timeInRaid;
                this.enemyStrength = enemyStrength;
                this.extraMapDifficulty = extraMapDifficulty;
            }
        }

        private State state;

        public int WaveNum => state.waveNum;
        public float TimeInRaid => state.timeInRaid;
        public float EnemyStrength => state.enemyStrength;
        public int ExtraDifficultyLevel => state.extraMapDifficulty;

        public PlannedWave(State state)
        {
            this.state = state;
        }
    }
}
