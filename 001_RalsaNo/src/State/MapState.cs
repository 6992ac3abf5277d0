/*
 * Serializable snapshot of one map: its grid size, terrain id grid, and the state of each manager
 * and system on it. The constructor creates fresh, empty state for every subsystem except
 * islandsMapState and genParams, which stay null until assigned. After deserialization,
 * lootPickupSystem is given an empty state when the saved data lacks one.
 */
using Infrastructure;
using System;

namespace RalsaNo.State
{
    [Serializable]
    public class MapState
    {
        public GridPosition size;
        public ObjectsManagerState objectsManager;
        public UnitsManagerState unitsManager;
        public NewTransportSystem.State transportState;
        public RaidAiSystemState raidAiSystem;
        public FlowFieldMoveSystemState flowFieldMoveSystem;
        public ProductionSystemState productionSystem;
        /// <summary>
        /// The field name is spelt sewerPositoins; serialized data depends on the field name as it
        /// stands.
        /// </summary>
        public VariationsDistributionManager.State sewerPositoins;
        public RandomDisplaySelectionsManager.State randomDisplayManager;
        public SharedStorageManager.State sharedStorage;

        public EnemyRaidSystem.State spawnSystem;

        public IslandsMap.State islandsMapState;
        public MapGenParams.CreationState genParams;

        public UpgradesManager.State upgradesManagerState;

        public CityManager.State cityManager;

        public LootPickupSystem.State lootPickupSystem;

        /// <summary>
        /// Indexed by two dimensions; the constructor stores the given array itself, not a copy.
        /// </summary>
        public int[,] terrainIds;

        public MapState(GridPosition size, int[,] terrainIds)
        {
            this.size = size;
            this.terrainIds = terrainIds;            

            objectsManager = new ObjectsManagerState();
            unitsManager = new UnitsManagerState();

            transportState = new NewTransportSystem.State();
            raidAiSystem = new RaidAiSystemState();
            flowFieldMoveSystem = new FlowFieldMoveSystemState();
            productionSystem = new ProductionSystemState();

            this.randomDisplayManager = new RandomDisplaySelectionsManager.State();
            this.sharedStorage = new SharedStorageManager.State();
            this.sewerPositoins = new VariationsDistributionManager.State();            

            cityManager = new CityManager.State();

            this.spawnSystem = new EnemyRaidSystem.State();
            upgradesManagerState = new UpgradesManager.State();
            this.lootPickupSystem = new LootPickupSystem.State();
        }

        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // Saved data without loot pickup state would leave this field null; creating an empty
            // state keeps later code from meeting a null, while other fields get no such default.
            if(this.lootPickupSystem == null)
            {
                this.lootPickupSystem = new LootPickupSystem.State();
            }
        }
    }
}
