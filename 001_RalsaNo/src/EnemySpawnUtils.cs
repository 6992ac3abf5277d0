/*
 * Builds enemy spawn sets for islands, spawners and raid waves, then places the enemies on a map.
 * Each of the three builders reads its own points config under "difficulty.landing-difficulty" and
 * looks up the biome's enemy-set ranges for the difficulty tier. It passes both to GenerateSet,
 * together with a distance or threat level and a points multiplier, and wraps the result in an
 * EnemySpawnSetInstance. SpawnSet then walks that set's entries and gets a tile for each enemy
 * from a caller-supplied position getter. It drops the enemy at a random point inside that tile,
 * adds it to the map and reports it through an optional callback.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public static class EnemySpawnUtils
    {
        public static EnemySpawnSetInstance GetIslandSpawnFromTier(int difficultyTier, int distance, BiomeType biome, float extraPointsMul = 1)
        {
            // The config key is the only difference between this builder and the spawner builder
            // below; the biome lookup and the generation call are the same.
            EnemyValueFromDifficultyConfig cnf = GameConfig.Config.GetValue<EnemyValueFromDifficultyConfig>("difficulty.landing-difficulty.island-enemies");
            
            Dictionary<EnemyTypeSetDef, RangeValue> dict = biome.EnemySetsPerDifficulty.GetValue(difficultyTier);
            
            return new EnemySpawnSetInstance(cnf.GenerateSet(dict, difficultyTier, distance, extraPointsMul));
        }
        
        public static EnemySpawnSetInstance GetSpawnerSpawnFromStrength(int difficultyTier, int distance, BiomeType biome, float extraPointsMul = 1)
        
        {
            EnemyValueFromDifficultyConfig cnf = GameConfig.Config.GetValue<EnemyValueFromDifficultyConfig>("difficulty.landing-difficulty.spawner-enemies");
            
            Dictionary<EnemyTypeSetDef, RangeValue> dict = biome.EnemySetsPerDifficulty.GetValue(difficultyTier);
            
            return new EnemySpawnSetInstance(cnf.GenerateSet(dict, difficultyTier, distance, extraPointsMul));
        }
        
        /// <summary>
        /// The threat level goes into the same GenerateSet argument that the other two builders
        /// fill with distance.
        /// </summary>
        public static EnemySpawnSetInstance GetWaveSpawnFromStrength(int difficultyTier, int threatLevel, BiomeType biome, float extraPointsMul = 1)
        {
            EnemyValueFromDifficultyConfig cnf = GameConfig.Config.GetValue<EnemyValueFromDifficultyConfig>("difficulty.landing-difficulty.raid-enemies");
            
            Dictionary<EnemyTypeSetDef, RangeValue> dict = biome.EnemySetsPerDifficulty.GetValue(difficultyTier);
            
            return new EnemySpawnSetInstance(cnf.GenerateSet(dict, difficultyTier, threatLevel, extraPointsMul));
        }
        
        public static void SpawnSet(EnemySpawnSetInstance enemies, MapInstance map, System.Func<GridPosition> positionGetter, System.Action<Unit, GridPosition> spawnCallback)
        {
            // Wraps a getter that ignores unit type so that it fits the typed overload, which does
            // the actual spawning.
            SpawnSet(enemies, map, x => positionGetter(), spawnCallback);
        }
        
        public static void SpawnSet(EnemySpawnSetInstance enemies, MapInstance map, System.Func<UnitType, GridPosition> positionGetter, System.Action<Unit, GridPosition> spawnCallback = null)
        {
            // Entries are read from the set's dictionary values, so the order of spawning follows
            // that dictionary's enumeration order.
            foreach (EnemySpawnEntryInstance enemyInstance in enemies.Entries.Values)
            {
                UnitType enemy = enemyInstance.Enemy;

                for (int i = 0, n = enemyInstance.Amount; i < n; i++)
                {
                    GridPosition grPos = positionGetter(enemy);

                    // A null tile ends only the current entry's remaining amount; the outer loop
                    // still goes on to the next enemy type.
                    if (grPos == null)
                        break;

                    // Picks a random point between the tile's bottom-left and top-right world
                    // corners. For example, a tile whose corners map to (4,6) and (5,7) yields x
                    // between 4 and 5 and y between 6 and 7.
                    WorldPosition spawnPos = new WorldPosition(UnityEngine.Random.Range(grPos.ToWorldPosition().x, grPos.ToWorldTopRight().x), UnityEngine.Random.Range(grPos.ToWorldPosition().y, grPos.ToWorldTopRight().y));

                    Unit unit = map.AddUnit(enemy.CreateUnitState(spawnPos));
                    
                    // The callback gets the grid tile that was handed out, not the randomized
                    // world position used for the unit.
                    spawnCallback?.Invoke(unit, grPos);
                }
            }
        }
    }
}
