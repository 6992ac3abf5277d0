/*
 * Places enemy raids on a map. Units spawn on random free tiles within five steps of a spawn
 * point, which is first moved to the nearest tile that is not blocked for enemies and has a
 * direction in the raid flow field. Both searches share the lazily fetched blocker map for the
 * block-enemy filter. SpawnEnemyRaid either builds the enemy set from difficulty, threat and biome
 * or takes a ready set, and it ties each spawned unit's raid AI to the first unit spawned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class RaidSpawner
    {
        private MapInstance map;
        private BlockedTilesManager blockManager;
        private EntityFilterType blockFilter;

        private BlockedTilesInstance _blockedTilesInstance;

        /// <summary>
        /// Fetched on first use and cached for later searches.
        /// </summary>
        private BlockedTilesInstance BlockedTilesInstance => _blockedTilesInstance ?? 
                                                             (_blockedTilesInstance = blockManager
                                                           .GetOrCreateBlockerMap(blockFilter));

        public RaidSpawner(MapInstance map, BlockedTilesManager blockManager)
        {
            this.map = map;
            this.blockManager = blockManager;
            blockFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy");
        }

        public ActiveRaid.State SpawnEnemyRaid(int difficultyLevel, int threatLevel, float extraValueMul = 1f, GridPosition spawnPoint = null)
        {
            var enemies = EnemySpawnUtils.GetWaveSpawnFromStrength(difficultyLevel, threatLevel, map.GenParams.biome, extraValueMul);
            return SpawnEnemyRaid(enemies, spawnPoint);
        }

        public ActiveRaid.State SpawnEnemyRaid(EnemySpawnSetInstance enemies, GridPosition spawnPoint = null)
        {
            // A point passed in also goes through this search, so it ends on an unblocked tile
            // that has a flow direction.
            spawnPoint = GetRandomEdgeSpawnPoint(spawnPoint);

            // Unblocked tiles up to distance 5 from the spawn point, joined by orthogonal steps
            // only, form the placement pool.
            var mapSearcher = new MapSearcher(map.Size)
                              .SetSearchDistance(0, 5)
                              .SetAllowDiagonal(false)
                              .SetValidFunc((x, y) => !BlockedTilesInstance.blockedTiles[x, y]);
            var possibleGrids = mapSearcher.GetConnectedNeighbors(new[] { spawnPoint });
            var spawnedUnits = new HashSet<Unit>();

            Unit firstUnit = null;
            // Units may share a tile because each pick is independent; null is passed when the
            // pool is empty.
            Func<GridPosition> pickGridFunc = () => possibleGrids.Count > 0 ? possibleGrids[UnityEngine.Random.Range(0, possibleGrids.Count)] : null;
            Action<Unit, GridPosition> postSpawnAction = (spawn, grid) =>
            {
                if (firstUnit == null)
                {
                    firstUnit = spawn;
                }
                
                // AI components are copied to an array before removal so the component collection
                // is not changed while it is being enumerated. Every unit, the first one included,
                // then follows the first unit's entity id.
                spawn.GetComponentsOfType<UnitComponentAiBase>().ToArray().Iterate(x => spawn.RemoveComponent(x.ThisComponent));
                spawn.AddComponent(new State.UnitComponentRaidAiState(firstUnit.EntityId));

                spawnedUnits.Add(spawn);
            };
            EnemySpawnUtils.SpawnSet(enemies, map, pickGridFunc, postSpawnAction);

            return ActiveRaid.CreateState(spawnPoint, spawnedUnits);
        }

        public GridPosition GetRandomEdgeSpawnPoint(GridPosition originPoint = null)
        {
            var startPoint = originPoint ?? MapUtils.GetRandomEdgeTile(map.Size);
            var flowField = map.FlowFieldsManager.GetOrCreateFlowField(map.RaidAiSystem.FlowFieldMetadata, out int offset);
            var mapSearcher = new MapSearcher(map.Size)
                              .SetAllowDiagonal(false)
                              .SetValidFunc((x, y) => !BlockedTilesInstance.blockedTiles[x, y] && flowField.GetDirection(x, y) != null);
            return mapSearcher.GetClosestValidNeighbor(startPoint);
        }
    }
}
