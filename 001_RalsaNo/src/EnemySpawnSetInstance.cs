/*
 * Turns a difficulty level and an in-map value into a point budget, spends it on randomly chosen
 * enemy unit types, and stores the result as counts keyed by unit id.
 * EnemyValueFromDifficultyConfig reads its curves from config and computes the budget in
 * GetValueFromDefintions. GenerateUnitDict then picks one EnemyTypeSetDef from the options and
 * spreads the points over that set's units, and GenerateSet wraps the counts in an
 * EnemySpawnSetInstance.State. EnemySpawnSetInstance builds a UnitType-keyed view over that state,
 * and State.Add accumulates counts into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class EnemySpawnSetInstance
    {
        [Serializable]
        public class State
        {
            /// <summary>
            /// Keyed by UnitType.Id so the state can be serialized; EnemySpawnSetInstance resolves
            /// the ids back to types.
            /// </summary>
            public Dictionary<int, EnemySpawnEntryInstance.State> entries = new Dictionary<int, EnemySpawnEntryInstance.State>();

            /// <summary>
            /// Creates a zero-amount entry the first time a type is added, so repeated calls sum:
            /// adding 3 and then 2 of one type leaves amount 5.
            /// </summary>
            public void Add(UnitType unitType, int amount)
            {
                if (!entries.ContainsKey(unitType.Id))
                {
                    entries[unitType.Id] = new EnemySpawnEntryInstance.State()
                    {
                        unitId = unitType.Id,
                        amount = 0,
                    };
                }

                entries[unitType.Id].amount += amount;
            }
        }

        protected State state;

        public Dictionary<UnitType, EnemySpawnEntryInstance> Entries { get; protected set; }

        public EnemySpawnSetInstance(State state)
        {
            this.state = state;
            // Entries is built once here, so entries added to state later through State.Add do not
            // appear in it.
            Entries = state.entries.ToDictionary(x => TypesManager.GetByIdWithNull<UnitType>(x.Key), x => new EnemySpawnEntryInstance(x.Value));
        }

        public override string ToString()
        {
            return string.Join("\n", Entries.Values.Select(x => x.ToString()).ToArray());
        }
    }

    public class EnemyTypeSetDef : ICreateFromString
    {
        public Dictionary<UnitType, RangeValue> enemies;

        /// <summary>
        /// Reads the set named by key under difficulty.enemy-spawn-sets and parses its allocation
        /// map into a weight range per unit type.
        /// </summary>
        public EnemyTypeSetDef(string key)
        {
            var entity = GameConfig.Config.GetValue<ConfigEntity>($"difficulty.enemy-spawn-sets.{key}");
            enemies = ConfigUtils.ParseDictionarySpecificKey<UnitType, RangeValue>(entity, "allocation");
        }
    }

    public class EnemyValueFromDifficultyConfig : ICreateFromConfig
    {
        /// <summary>
        /// Static switch for this class's log output about point calculation.
        /// </summary>
        public static bool debugScore;

        /// <summary>
        /// Curves read from config: base points and a growth factor by difficulty, a multiplier by
        /// in-map value, and a random range applied last.
        /// </summary>
        protected RangeDefintions<float> baseValues;
        protected RangeDefintions<float> levelDeltaMultipliers;
        protected RangeDefintions<float> inMapMultipliers;
        protected RangeValue variation;

        public EnemyValueFromDifficultyConfig(ConfigEntity config)
        {
            this.baseValues = new RangeDefintions<float>(config.GetValue<ConfigEntity>("base-values"));
            this.levelDeltaMultipliers = new RangeDefintions<float>(config.GetValue<ConfigEntity>("per-level-delta"));
            this.inMapMultipliers = new RangeDefintions<float>(config.GetValue<ConfigEntity>("in-map-multiplier"));
            this.variation = config.GetValue<RangeValue>(nameof(variation));
        }

        public Dictionary<UnitType, int> GenerateUnitDict(Dictionary<EnemyTypeSetDef, RangeValue> enemySetOptions, int difficulty, int inMapValue, float extraPointsMul = 1)
        {
            var units = new Dictionary<UnitType, int>();
            var value = GetValueFromDefintions(difficulty, inMapValue);
            value *= extraPointsMul;
            if(debugScore) UnityEngine.Debug.Log($"Points before difficulty: {value}, extraMul: {extraPointsMul}");
            // Global stat modifiers registered under df-enemy-numbers adjust the budget after
            // extraPointsMul has been applied.
            value = StatModifiersManager.Instance.ApplyModifiers(value, null, "df-enemy-numbers");
            if (debugScore) UnityEngine.Debug.Log($"Final Points: {value}");

            // Rolls a weight for every set option, picks one set from those weights, then rolls a
            // weight for each unit type in that set.
            var enemyDict = enemySetOptions
                .ToDictionary(x => x.Key, x => x.Value.GetRandomFloat())
                .GetRandomByChances(1).enemies
                .ToDictionary(x => x.Key, x => x.Value.GetRandomFloat());

            // Rescales the weights into shares of the budget: with 100 points and weights A=3 and
            // B=1, A gets 75 and B gets 25.
            var totalWeight = enemyDict.Values.Sum();
            foreach (var kv in enemyDict.ToArray())
            {
                enemyDict[kv.Key] = kv.Value / totalWeight * value;
            }

            // Each pass drops the types whose cost (Key.Value) exceeds the remaining points and
            // then buys one unit. The loop ends when no type is affordable.
            while (enemyDict.Count > 0)
            {
                var hasSmaller = false;
                foreach (var kv in enemyDict.ToArray())
                {
                    if (kv.Key.Value > value)
                    {
                        enemyDict.Remove(kv.Key);
                    }
                    else if (kv.Value > 0)
                    {
                        hasSmaller = true;
                    }
                }

                if (enemyDict.Count == 0)
                {
                    break;
                }

                // When one type remains or no share is left above zero, all leftover points go to
                // the first remaining entry. Its cost does not exceed the points, so the floored
                // count is at least one for a positive cost: 25 points at cost 10 gives 2.
                if (enemyDict.Count == 1 || !hasSmaller)
                {
                    var lowestUnit = enemyDict.First().Key;
                    var amount = Mathf.FloorToInt(value / lowestUnit.Value);
                    units[lowestUnit] = units.GetOrDefault(lowestUnit) + amount;
                    break;
                }

                // Continuing the example with costs A=30 and B=10, picking B leaves its share at
                // 15 and the budget at 90. Shares track each type's unspent portion, while the
                // budget decides what is still affordable.
                var pickedUnitType = enemyDict.GetRandomByChances();

                try
                {
                    units[pickedUnitType] = units.GetOrDefault(pickedUnitType) + 1;
                }
                catch (Exception)
                {
                    UnityEngine.Debug.Log("Exception");
                    units[pickedUnitType] = units.GetOrDefault(pickedUnitType) + 1;
                }

                enemyDict[pickedUnitType] -= pickedUnitType.Value;
                value -= pickedUnitType.Value;
            }

            return units;
        }
        
        /// <summary>
        /// Same counts as GenerateUnitDict, but stored by unit id and ready to serialize or to
        /// build an EnemySpawnSetInstance.
        /// </summary>
        public EnemySpawnSetInstance.State GenerateSet(Dictionary<EnemyTypeSetDef, RangeValue> enemySetOptions, int difficulty, int inMapValue, float extraPointsMul = 1)
        {
            var enemyDict = GenerateUnitDict(enemySetOptions, difficulty, inMapValue, extraPointsMul);
            var state = new EnemySpawnSetInstance.State();
            foreach (var kv in enemyDict)
            {
                state.entries[kv.Key.Id] = new EnemySpawnEntryInstance.State()
                {
                    unitId = kv.Key.Id,
                    amount = kv.Value,
                };
            }

            return state;
        }

        private float GetValueFromDefintions(int difficulty, int inMapValue)
        {
            var baseVal = this.baseValues.GetValue(difficulty, out var pow);
            var levelDeltaMulBase = this.levelDeltaMultipliers.GetValue(difficulty);
            // The exponent counts the difficulty steps past the rounded pow returned by
            // baseValues, and it never goes below zero.
            var levelDeltaMulPow = Mathf.Max(0, difficulty - Mathf.RoundToInt(pow));
            var inMapMultiplier = this.inMapMultipliers.GetValue(inMapValue);
            var variationVal = variation.GetRandomFloat();
            // With base 50, pow 3, difficulty 5, growth 1.2, in-map 1.5 and variation 0.9, this
            // gives 50 × 1.44 × 1.5 × 0.9 = 97.2 points.
            var valueToSpend = (baseVal * Mathf.Pow(levelDeltaMulBase, levelDeltaMulPow)) * inMapMultiplier * variationVal;
            if (debugScore)
            {
                UnityEngine.Debug.Log($"Points: {valueToSpend}\nvariationVal: {variationVal}\ninMapMultiplier: {inMapMultiplier}\ninMapValue: {inMapValue}\nlevelDeltaMulBase: {levelDeltaMulBase}\nlevelDeltaMulPow: {levelDeltaMulPow}\nbaseVal: {baseVal}");
            }
            
            return valueToSpend;
        }
    }
}
