/*
 * Holds the settings one generated map is built from: biome, difficulty, island type chances,
 * resource spawn rules, rolled resource amounts, two relics and a ruin type.
 * GenerateParams(mapNum, difficulty, biome) rolls a fresh set from the biome's per-difficulty
 * tables. CreationState turns a set into plain ids and counts. GenerateParams(CreationState)
 * rebuilds a set from that snapshot: it first rolls a fresh set for the saved biome and
 * difficulty, then overwrites the rolled relics, resource amounts, relic index and ruin type with
 * the saved values.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class MapGenParams : IIdentifiable
    {
        /// <summary>
        /// Keeps types only as integer ids so the snapshot can be serialized and later resolved
        /// back through TypesManager.
        /// </summary>
        [Serializable]
        public class CreationState
        {
            public int mapNum;
            public int mapDifficulty;
            public int biomeId;
            public List<int> relicIds;
            public int lastGivenRelic;
            public Dictionary<int, int> resourceAmounts;
            public int ruinTypeId;
            public CreationState(MapGenParams genParams)
            {
                mapNum = genParams.mapNum;
                mapDifficulty = genParams.mapDifficulty;
                biomeId = genParams.biome.Id;
                relicIds = genParams.relics.Select(x => x.Id).ToList();
                lastGivenRelic = genParams.lastGivenRelic;
                // Resource levels are re-keyed from MapSpawnType to its Id, with the amounts
                // carried over.
                resourceAmounts = genParams.resourceSpawnInstance.resourceLevels.ToDictionary(x => x.Key.Id, x => x.Value);
                // -1 is stored when there is no ruin type.
                ruinTypeId = genParams.ruinType?.Id ?? -1;
            }
        }
        public static MapGenParams GenerateParams(CreationState creationState)
        {
            // This call rolls random relics, amounts and a ruin type, and the lines below replace
            // them. So only islandTypeChances, resourceSpawnDefs and raidDefs are taken fresh from
            // the biome tables at the saved difficulty.
            var ret = MapGenParams.GenerateParams(
                creationState.mapNum, 
                creationState.mapDifficulty, 
                TypesManager.GetByIdWithNull<BiomeType>(creationState.biomeId)
            );


            ret.relics = creationState.relicIds.Select(x => TypesManager.GetByIdWithNull<ItemType>(x)).ToList();
            ret.lastGivenRelic = creationState.lastGivenRelic;
            // Ids that no longer resolve are filtered out before building the dictionary, since a
            // Dictionary cannot take a null key.
            ret.resourceSpawnInstance.resourceLevels = creationState.resourceAmounts
                .Where(x => TypesManager.GetByIdWithNull<MapSpawnType>(x.Key) != null)
                .ToDictionary(x => 
                TypesManager.GetByIdWithNull<MapSpawnType>(x.Key), 
                x => x.Value
            );
            // A stored -1 goes through the same lookup as any other id.
            ret.ruinType = TypesManager.GetByIdWithNull<MapSpawnType>(creationState.ruinTypeId);

            return ret;
        }
        public Dictionary<IslandType, float> islandTypeChances;
        public ResourceSpawnDefs resourceSpawnDefs;
        public ResourceSpawnInstance resourceSpawnInstance;
        public RaidPlanDefs raidDefs;
        public int mapDifficulty;

        public int mapNum;
        public BiomeType biome;
        public List<ItemType> relics;

        // index of last relic in list that was given to player.
        public int lastGivenRelic;

        /// <summary>
        /// A new GUID is made in the constructor and is not part of CreationState, so a rebuilt set
        /// gets a different Key.
        /// </summary>
        public string Key { get; protected set; }

        /// <summary>
        /// Keys of the candidate ruin spawn types; GenerateParams picks one of them at random.
        /// </summary>
        public static string[] ruinTypes = new[]
        {
            "ruins-tech", "ruins-ind", "ruins-lab"
        };
        public MapSpawnType ruinType;

        /// <summary>
        /// Protected, so outside code gets instances only through GenerateParams.
        /// </summary>
        protected MapGenParams()
        {
            Key = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// A resource that a map must contain, given as an amount and a distance range; ToString
        /// prints "key / distance range = amount".
        /// </summary>
        public class MustHaveResource
        {
            public RangeValue distance;
            public int amount;
            public MapSpawnType resourceObj;
            public MustHaveResource(MapSpawnType resourceObj, int amount, RangeValue distance)
            {
                this.resourceObj = resourceObj;
                this.amount = amount;
                this.distance = distance;
            }
            public override string ToString()
            {
                return string.Format("{0} / distance {1} = {2}", resourceObj.Key, distance, amount);
            }
        }

        public class ResourceSpawnDefs
        {
            public Dictionary<MapSpawnType, float> resourceDifficultyModifiers;
            public Dictionary<MapSpawnType, RangeValue> _resourceDistances;
            public List<MustHaveResource> mustHaves;

            /// <summary>
            /// Used for any resource that has no entry in _resourceDistances.
            /// </summary>
            public static RangeValue defaultDistance = new RangeValue(0f, 99f);
            public RangeValue GetDistanceRange(MapSpawnType res)
            {
                return _resourceDistances.GetOrDefault(res, defaultDistance);
            }
        }

        public class ResourceSpawnInstance
        {
            public Dictionary<MapSpawnType, int> resourceLevels;
        }


        /// <summary>
        /// Every per-difficulty table is indexed by landingDifficulty. A missing
        /// ResourceDifficultyModifiers table gives an empty dictionary, but a missing
        /// MustHaveResources table leaves mustHaves null. Two relics are drawn by chance without
        /// repeats.
        /// </summary>
        public static MapGenParams GenerateParams(int mapNum, int landingDifficulty, BiomeType biome)
        {
            return new MapGenParams
            {
                mapNum = mapNum,
                mapDifficulty = landingDifficulty,
                islandTypeChances = biome.IslandTypes.GetValue(landingDifficulty),
                biome = biome,
                raidDefs = biome.RaidDefs,

                resourceSpawnDefs = new ResourceSpawnDefs
                {
                    resourceDifficultyModifiers = biome.ResourceDifficultyModifiers?.GetValue(landingDifficulty) ?? new Dictionary<MapSpawnType, float>(),
                    _resourceDistances = biome.ResourceSpawnDefsPerLevel.GetValue(landingDifficulty).distancePerResource,
                    mustHaves = biome.MustHaveResources?.GetValue(landingDifficulty)
                },
                resourceSpawnInstance = new ResourceSpawnInstance
                {
                    resourceLevels = GenerateRandomResourceAmounts(
                        biome.ResourceSpawnDefsPerLevel.GetValue(landingDifficulty).amountLevelPerResource, 
                        biome.ResourceSpawnDefsPerLevel.GetValue(landingDifficulty).totalAmount
                    )
                },
                relics = biome.GetRelicChances().GetMultiNonRecurringByChances(2),
                ruinType = TypesManager.GetByKeyWithNull<MapSpawnType>(ruinTypes.GetRandomElement())
            };
        }

        /// <summary>
        /// Gives each type its rounded minimum, then spends what is left of total on a pool that
        /// holds max − min copies of each type. Example: A [1,3], B [0,2], total 4. A gets 1,
        /// leaving 3. The pool is [A,A,B,B]. Drawing 3 non-recurring entries, say A,B,B, ends with
        /// A=2, B=2. A type with minimum 0 gets a key only if it is drawn.
        /// </summary>
        protected static Dictionary<MapSpawnType, int> GenerateRandomResourceAmounts(Dictionary<MapSpawnType, RangeValue> ranges, int total)
        {
            var ret = new Dictionary<MapSpawnType, int>();
            var remaining = total;

            var list = new List<MapSpawnType>();
            foreach(var pair in ranges)
            {
                var min = Mathf.RoundToInt(pair.Value.min);
                var max = Mathf.RoundToInt(pair.Value.max);

                // A minimum of 0 or less adds no entry here and does not reduce remaining.
                if(min > 0) 
                {
                    ret[pair.Key] = min;
                    remaining -= min;
                }
                // The loop counts from the rounded min up to the rounded max, so a type can gain
                // at most max − min from the draw.
                for(int i = min; i < max; ++i)
                {
                    list.Add(pair.Key);
                }
            }

            foreach(var type in list.GetMultiNonRecurringRandom(remaining))
            {
                // GetOrDefault covers types that were first seen in the draw.
                ret[type] = ret.GetOrDefault(type, 0) + 1;
            }

            return ret;
        }
    }
}
