/*
 * Runs a ruins store. On the first initialization after caching, it fills persisted state with,
 * for each store set, a random list of crafting-type ids and a random charge count, both shaped by
 * map difficulty. Config links a store type to its sets, to per-difficulty ranges for option and
 * charge counts, and to weights per preferred type. Afterwards, callers read sets and their
 * entries, and spend charges from a named set or from the first set with any left. The loot set is
 * looked up by key and may be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Random = Infrastructure.Random;

namespace RalsaNo
{
    public class MapObjectComponentRuinStore : MapObjectComponentWithWindow, ISelectedWidget, IChargesManager
    {
        public class ComponentConfigData : ComponentConfigDataBase
        {
            public string storeType;
            public Dictionary<string, RangeDefintions<RangeValue>> storeSetOptionAmountsPerDifficulty;
            public Dictionary<string, RangeDefintions<RangeValue>> storeSetChargesPerDifficulty;
            public Dictionary<string, float> preferredTypes;
            public LootSetBase lootSet;
            
            public ComponentConfigData(ConfigEntity config)
            {
                storeType = config.GetValue<string>("store-type");
                // The store type selects a subtree of the global game config, and its store-sets
                // children supply both range tables, keyed by set name.
                var storeCfg = GameConfig.Config.GetChild($"ruins-store.store-types.{storeType}");
                storeSetOptionAmountsPerDifficulty = new Dictionary<string, RangeDefintions<RangeValue>>();
                storeSetChargesPerDifficulty = new Dictionary<string, RangeDefintions<RangeValue>>();
                foreach (var storeSetCfg in storeCfg.GetChild("store-sets").GetChildEntities())
                {
                    var key = storeSetCfg.Key;
                    var options = new RangeDefintions<RangeValue>(storeSetCfg.GetChild("options"));
                    var charges = new RangeDefintions<RangeValue>(storeSetCfg.GetChild("charges"));
                    storeSetOptionAmountsPerDifficulty[key] = options;
                    storeSetChargesPerDifficulty[key] = charges;
                    // preferredTypes is read from the store-type entry rather than the set entry,
                    // so it holds the same weights for every set; it is assigned inside this loop.
                    preferredTypes = ConfigUtils.ParseDictionary<float>(storeCfg, "preferred-types");
                }

                string lootSetKey = config.GetValue<string>("loot-set");
                lootSet = TypesManager.Instance.GetByKey<LootSetType>(lootSetKey)?.LootSet;
            }
        }

        protected ComponentConfigData configData;
        
        public float OrderValue => 0.0f;

        public LootSetBase LootSet => configData.lootSet;

        RalsaNo.State.MapObjectComponentRuinStoreState State => (RalsaNo.State.MapObjectComponentRuinStoreState)state;

        public MapObjectComponentRuinStore(RalsaNo.State.MapObjectComponentRuinStoreState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
        }

        public override void InitAfterCaching()
        {
            base.InitAfterCaching();
            // A null entries map means the stock was never generated; saved state is kept as
            // loaded.
            if (State.entriesPerSet == null)
            {
                InitializeState(Map.GenParams.mapDifficulty);
            }
        }

        public void ReduceCharge(string set)
        {
            // Decrements without any check, so callers must pass a set that exists and still has
            // charges.
            State.chargesPerSet[set]--;
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetRuinsStoreScript.Create(this);
        }

        public int GetSetCharges(string set)
        {
            return State.chargesPerSet.GetOrDefault(set, 0);
        }

        public IEnumerable<string> GetSets()
        {
            return State.entriesPerSet.Keys;
        }

        public List<CraftingType> GetSetEntries(string set)
        {
            // Unknown sets yield an empty list.
            var listOfIds = State.entriesPerSet.GetOrDefaultFunc(set, () => new List<int>());
            return listOfIds.Select(x => TypesManager.GetByIdWithNull<CraftingType>(x)).ToList();
        }

        public int GetCharges()
        {
            return State.chargesPerSet.Values.Sum();
        }
        
        public bool DecreaseCharge()
        {
            // Takes one charge from the first set, in dictionary enumeration order, that still has
            // any, and returns at once; returns false when every set is at zero.
            foreach (var storePair in State.chargesPerSet)
            {
                if (storePair.Value > 0)
                {
                    State.chargesPerSet[storePair.Key]--;
                    return true;
                }
            }
            
            return false;
        }

        private void InitializeState(int mapDifficulty)
        {
            // Per set: roll how many entries to offer, first draw each loot category's guaranteed
            // minimum, then fill the rest with weighted draws across categories, and finally roll
            // the charges.
            State.entriesPerSet = new Dictionary<string, List<int>>();

            foreach (var setKey in configData.storeSetOptionAmountsPerDifficulty.Keys)
            {
                var resultList = State.entriesPerSet[setKey] = new List<int>();
                
                var setCfg = GameConfig.Config.GetChild($"ruins-store.store-sets.{setKey}");
                var resultChances = new Dictionary<string, float>();

                var lootCategoriesWithTypes = new Dictionary<string, Dictionary<string, Dictionary<CraftingType, float>>>();

                // Entries still to draw after the minimums. Guaranteed picks count against it, so
                // it can drop to zero or below, leaving the second phase nothing to draw.
                int amountsLeft = configData.storeSetOptionAmountsPerDifficulty[setKey].GetValue(mapDifficulty).GetRandomInt();
                float diffMul = setCfg.GetValue<float>("difficulty-reduction-mul");
                foreach (var lootCat in setCfg.GetChild("loot-categories").GetChildEntities())
                {
                    // A category's chance defaults to 1 and its guaranteed minimum to 0.
                    resultChances[lootCat.Key] = lootCat.GetValueOrDefault<float>("chance", 1);
                    int baseAmount = lootCat.GetValueOrDefault<int>("min", 0);
                    var typesInCat = new Dictionary<string, Dictionary<CraftingType, float>>();
                    // Only types in this category at or below the map difficulty qualify; they are
                    // grouped by preferred type, each starting at weight 1.
                    foreach (CraftingType type in TypesManager.Instance.GetAllEntities<CraftingType>()
                                 .Where(x => x.LootCategory == lootCat.Key && x.LootDifficulty <= mapDifficulty))
                    {
                        var typesPerCat = typesInCat.GetOrAddNew(type.PreferredType);
                        typesPerCat[type] = 1.0f;
                    }

                    foreach (var pair in typesInCat)
                    {
                        // Within each preferred-type group, weight falls by the
                        // difficulty-reduction multiplier per level below the group's hardest
                        // type. For example, with diffMul 0.5 and a hardest level of 3, a level-1
                        // type gets 0.5^2 = 0.25; types flagged to ignore difficulty keep 1.
                        int highestDifficulty = 0;
                        foreach (var typePair in pair.Value)
                        {
                            highestDifficulty = Mathf.Max(highestDifficulty, typePair.Key.LootDifficulty);
                        }

                        // Keys are copied to an array before the loop that assigns new weights to
                        // them.
                        foreach (var type in pair.Value.Keys.ToArray())
                        {
                            if (!type.IgnoreDifficultyInChances)
                            {
                                float multiplier = Mathf.Pow(diffMul, highestDifficulty - type.LootDifficulty);
                                pair.Value[type] *= multiplier;
                            }
                        }
                    }
                    
                    
                    // Only groups with at least one type get a weight, taken from preferredTypes
                    // or 1 when absent.
                    var preferredTypeChances = new Dictionary<string, float>();
                    foreach (var pair in typesInCat)
                    {
                        if (pair.Value.Count > 0)
                        {
                            preferredTypeChances[pair.Key] = configData.preferredTypes.GetOrDefault(pair.Key, 1.0f);
                        }
                    }

                    // Guaranteed picks choose a weighted group, then a weighted type within it.
                    // Each picked type is removed so it can't repeat, and an emptied group leaves
                    // the draw. The loop stops early when nothing is left.
                    for (int i = 0; i < baseAmount; i++)
                    {
                        if (preferredTypeChances.Count == 0)
                        {
                            break;
                        }

                        string type = Utils.GetRandomByChances(preferredTypeChances);
                        var entriesInType = typesInCat[type];
                        var addedType = Utils.GetRandomByChances(entriesInType);
                        
                        if (addedType == null)
                            break;
                        
                        resultList.Add(addedType.Id);
                        
                        amountsLeft--;
                        entriesInType.Remove(addedType);
                        if (entriesInType.Count == 0)
                        {
                            preferredTypeChances.Remove(type);
                        }
                    }

                    // A category stays in the second-phase pool only if it still has undrawn
                    // types; its remaining weights carry over unchanged.
                    if (preferredTypeChances.Count > 0)
                    {
                        lootCategoriesWithTypes[lootCat.Key] = typesInCat;
                    }
                }

                // Keys are drawn only from categories still in lootCategoriesWithTypes.
                for (int i = 0; i < amountsLeft && lootCategoriesWithTypes.Count > 0; i++)
                {
                    // Categories are picked by their configured chance, then a group and a type as
                    // in the first phase. Drained groups and categories are removed, so the loop
                    // also ends once the pool is empty.
                    string key = lootCategoriesWithTypes.Keys.GetRandomByChances(x => resultChances[x]);

                    Dictionary<string, float> preferredTypeChances = new Dictionary<string, float>();
                    foreach (var pair in lootCategoriesWithTypes[key])
                    {
                        if (pair.Value.Count > 0)
                        {
                            preferredTypeChances[pair.Key] = configData.preferredTypes.GetOrDefault(pair.Key, 1.0f);
                        }
                    }

                    if (preferredTypeChances.Count == 0)
                        break;
                    
                    string type = Utils.GetRandomByChances(preferredTypeChances);
                    var entriesInType = lootCategoriesWithTypes[key][type];
                    var addedType = Utils.GetRandomByChances(entriesInType);
                    
                    if (addedType == null)
                        break;
                    
                    resultList.Add(addedType.Id);
                    
                    entriesInType.Remove(addedType);
                    if (entriesInType.Count == 0)
                    {
                        lootCategoriesWithTypes[key].Remove(type);
                    }
                    
                    if (lootCategoriesWithTypes[key].Values.All(x => x.Count == 0))
                    {
                        lootCategoriesWithTypes.Remove(key);
                    }
                }

                // Charges are rolled per set from that set's own range for this difficulty,
                // independent of how many entries were drawn.
                State.chargesPerSet[setKey] = configData.storeSetChargesPerDifficulty[setKey].GetValue(mapDifficulty).GetRandomInt();
            }
        }
    }
}
