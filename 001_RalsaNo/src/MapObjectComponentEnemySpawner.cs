/*
 * Ties an enemy spawn plan to a map object. Config values are read once into ComponentConfigData
 * at construction. InitAfterCaching then makes sure the state holds a raid plan, generating one
 * from the configured spawn definitions and the map's difficulty only when none exists. It wraps
 * that plan in a MapRaidPlan. SpawnerTime reads and writes the state directly.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectComponentEnemySpawner : MapObjectComponent
    {
        public ProductionType OnlyActiveOnProduction => configData.onlyActiveOnProduction;
        public int TierAdd => configData.tierAdd;
        public MapRaidPlan SpawnPlan { get; protected set; }
        public bool IsConnectedToHealth => configData.connectedToHealth;
        /// <summary>
        /// The health component is looked up on first access and cached. A null lookup result is
        /// not kept, so the lookup repeats on later accesses.
        /// </summary>
        public MapEntityComponentHealth Health => _health ?? (_health = MapEntity.GetComponentOfType<MapEntityComponentHealth>());
        protected MapEntityComponentHealth _health;
        protected ComponentConfigData configData;

        public float SpawnerTime
        {
            get => State.spawnerTime;
            set => State.spawnerTime = value;
        }

        private MapObjectComponentEnemySpawnerState State => (MapObjectComponentEnemySpawnerState)state;
		
        public MapObjectComponentEnemySpawner(MapObjectComponentEnemySpawnerState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
        }

        public override void InitAfterCaching()
        {
            base.InitAfterCaching();
            // Generation is skipped when the state already has a plan, so an existing plan is
            // reused instead of being rolled again.
            if (State.raidPlan == null)
            {
                State.raidPlan = configData.spawnDefs.GenerateRaidPlan(Map.GenParams.mapDifficulty);
            }

            SpawnPlan = new MapRaidPlan(State.raidPlan);
        }

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public ProductionType onlyActiveOnProduction;
            public bool connectedToHealth;
            public int tierAdd;
            public RaidPlanDefs spawnDefs;
            
            public ComponentConfigData(ConfigEntity config)
            {
                onlyActiveOnProduction = config.GetValueOrDefault<ProductionType>("required-production", null);
                tierAdd = config.GetValueOrDefault("tier-add", 0);
                spawnDefs = config.GetValue<RaidPlanDefs>("spawns");
                connectedToHealth = config.GetValueOrDefault("health-based", false);
            }
        }
    }
}
