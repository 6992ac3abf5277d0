/*
 * Holds one map's saved state and builds the map's managers and systems from it, giving each the
 * instance itself so they can reach one another through its properties. CreateMapInstance
 * constructs the instance, runs an optional hook, then caches objects, units and carts before
 * marking caching finished. Simulate steps the systems in a fixed order each tick, then applies
 * removals queued during the tick and ends the game when no command-center object is left. Terrain
 * is kept twice, as resolved types in a grid and as ids in the state; both SetTerrains overloads
 * update the two and raise onTerrainsChanged.
 */
using System.Collections.Generic;
using System.Linq;
using Debug = UnityEngine.Debug;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapInstance : IMapInstance
    {
        /// <summary>
        /// Serialized map data. Size, terrain ids, gen params and island map state are read from
        /// and written back to it, so later saves carry changes made through this class.
        /// </summary>
        protected MapState state;
        /// <summary>
        /// Resolved terrain types indexed [x, y], kept in step with state.terrainIds by the
        /// constructor and both SetTerrains overloads.
        /// </summary>
        protected TerrainType[,] terrains;
        /// <summary>
        /// Entities queued by RemoveMapEntityDelayed. They are removed only after every system has
        /// run for the tick, or when BeforeSavingGame flushes them.
        /// </summary>
        protected List<MapEntity> delayedRemoves = new List<MapEntity>();

        /// <summary>
        /// Yields null when SystemsManager.Instance or its MapManager is null, through the
        /// null-conditional chain.
        /// </summary>
        public static MapInstance CurrentMap => SystemsManager.Instance?.MapManager?.CityMap;

        public CityManager CityManager { get; protected set; }
        public CityQuadManager QuadManager => CityManager.CityQuadManager;
        public CityAreaManager CityAreaManager => CityManager.CityAreaManager;
        public CityLightsManager CityLightsManager => CityManager.CityLightsManager;
        public TakeoffManager TakeoffManager => CityManager.TakeoffManager;

        public ObjectsManager ObjectsManager { get; protected set; }
        public UnitsManager UnitsManager { get; protected set; }
        public ConstructionStorageSystem ConstructionStorage { get; protected set; }
        public SharedStorageManager SharedStorageManager { get; protected set; }
        public ConstructionSystem ConstructionSystem { get; protected set; }
        public ItemDistributionSystem DistributionSystem { get; protected set; }
        public NewTransportGraphManager TransportGraphManager { get; protected set; }
        public WallsConnectionManager WallsConnectionManager { get; protected set; }
        public NewTransportSystem TransportSystem { get; protected set; }
        public HarvesterTransportSystem HarvesterTransportSystem { get; protected set; }
        public IEnumerable<MapObject> MapObjects => this.ObjectsManager.MapObjects;
        public DisabledObjectsSystem DisableSystem { get; protected set; }
        public MapObjectWarningManager WarningManager { get; protected set; }
        public PowerSystem PowerSystem { get; protected set; }
        public HealthRestoreSystem HealthRestoreSystem { get; protected set; }
        public UpkeepSystem UpkeepSystem { get; protected set; }
        public ProductionSystem ProductionSystem { get; protected set; }
        public ResearchSystem ResearchSystem { get; protected set; }
        public ResourcesSystem ResourcesSystem { get; protected set; }
        public UpgradesManager UpgradesManager { get; protected set; }
        public ShieldWinSystem ShieldWinSystem { get; protected set; }
        public LootPickupSystem LootPickupSystem { get; protected set; }
        public RaidAiSystem RaidAiSystem { get; protected set; }
        public EnemyDefensiveAiSystem EnemyDefensiveAiSystem { get; protected set; }
        public PlayerCharacterAiSystem PlayerAiSystem { get; protected set; }
        public GroupMoveSystem GroupMoveSystem { get; protected set; }
        public BlockedTilesManager BlockedTilesManager { get; protected set; }
        public FlowFieldsManager FlowFieldsManager { get; protected set; }
        public JumpPointSearchManager JumpPointSearchManager { get; protected set; }
        public EnemyRaidSystem EnemySpawnSystem { get; protected set; }
        public SpawnerObjectsSystem SpawnerObjectsSystem { get; protected set; }
        public FloorHeightManager FloorHeightManager { get; protected set; }
        public HiddenDisplayObjectsManager HideDisplayByTagsManager { get; protected set; }
        public VariationsDistributionManager SewerPositionsManager { get; protected set; }
        public BuildOnObjectManager BuildOnObjectManager { get; protected set; }
        public RandomDisplaySelectionsManager RandomDisplaySelectionsManager { get; protected set; }
        public CitizenDisplayManager CitizenDisplayManager { get; protected set; }
        public AttackSystem AttackSystem { get; protected set; }
        public TurretAiSystem AiSystem { get; protected set; }

        /// <summary>
        /// Read straight from the state; used by IsInBounds, by SetTerrains(int[,]) as its loop
        /// limits, and to place the raid AI target at the map center.
        /// </summary>
        public GridPosition Size => state.size;
        /// <summary>
        /// Set to true only at the end of InitAfterCaching, so it stays false while the
        /// onBeforeCache hook runs.
        /// </summary>
        public bool IsFinishedCaching { get; protected set; }
        public IslandsMap IslandsMap { get; protected set; }
        public MapGenParams GenParams { get; protected set; }

        public event System.Action onTerrainsChanged;

        /// <summary>
        /// Bundles global managers read from a SystemsManager at the moment it is built. Of its
        /// fields, the constructor below uses only economyManager, timeManager and systemsManager.
        /// </summary>
        public struct SystemReferences
        {
            public EconomyManager economyManager;
            public GlobalStorageSystem globalStorageSystem;
            public PubsubManager pubsub;
            public TimeManager timeManager;
            public SystemsManager systemsManager;
            public MessageSystem messageSystem;

            public SystemReferences(SystemsManager systemsManager)
            {
                economyManager = systemsManager.EconomyManager;
                globalStorageSystem = systemsManager.globalStorageSystem;
                pubsub = systemsManager.PubsubManager;
                timeManager = systemsManager.TimeManager;
                this.systemsManager = systemsManager;
                this.messageSystem = systemsManager.MessageSystem;
            }
        }

        /// <summary>
        /// The hook runs after every manager and system has been created but before any object,
        /// unit or cart is cached. Callers can therefore adjust the instance while
        /// IsFinishedCaching is still false.
        /// </summary>
        public static MapInstance CreateMapInstance(MapState state, MapGenParams genParams, SystemReferences systemReferences, System.Action<MapInstance> onBeforeCache)
        {
            MapInstance map = new MapInstance(state, genParams, systemReferences);
            onBeforeCache?.Invoke(map);
            map.CacheObjects();
            return map;
        }

        /// <summary>
        /// Gen params precedence: an explicit genParams is used and also written into the state
        /// through SetGenParams. Otherwise the params are rebuilt from state.genParams. If both are
        /// null, GenParams stays null.
        /// </summary>
        private MapInstance(MapState state, MapGenParams genParams, SystemReferences systemReferences)
        {
            this.state = state;
            if (genParams != null)
            {
                this.SetGenParams(genParams);
            }
            else
            {
                if (state.genParams != null)
                {
                    GenParams = MapGenParams.GenerateParams(state.genParams);
                }
            }

            // IslandsMap is built only when the state carries island data. Otherwise it stays null
            // until SetIslandsMap is called.
            if (state.islandsMapState != null)
            {
                IslandsMap = new IslandsMap(state.islandsMapState);
            }

            // Creation order matters where one system is handed another directly.
            // ConstructionStorage must exist before ConstructionSystem and TransportGraphManager
            // before TransportSystem. BlockedTilesManager must exist before the raid, spawner,
            // flow field, jump point, group move and player AI systems, and DisableSystem before
            // SpawnerObjectsSystem.
            ObjectsManager = new ObjectsManager(state.objectsManager, this);
            UnitsManager = new UnitsManager(state.unitsManager, this);
            FloorHeightManager = new FloorHeightManager(this);
            CityManager = new CityManager(state.cityManager, this);
            this.HideDisplayByTagsManager = new HiddenDisplayObjectsManager(this);
            this.SewerPositionsManager = new VariationsDistributionManager(this, state.sewerPositoins, GameConfig.Config.GetChild("display.sewers.distribution"));
            RandomDisplaySelectionsManager = new RandomDisplaySelectionsManager(this, state.randomDisplayManager);
            CitizenDisplayManager = new CitizenDisplayManager(this);

            DisableSystem = new DisabledObjectsSystem(this);
            WarningManager = new MapObjectWarningManager(this);
            PowerSystem = new PowerSystem(this);
            UpkeepSystem = new UpkeepSystem(this);

            ResourcesSystem = new ResourcesSystem(this);
            ProductionSystem = new ProductionSystem(state.productionSystem, this, systemReferences.economyManager);
            ResearchSystem = new ResearchSystem(systemReferences.systemsManager.ResearchManager, this);
            UpgradesManager = new UpgradesManager(this, state.upgradesManagerState);
            ShieldWinSystem = new ShieldWinSystem(this);

            SharedStorageManager = new SharedStorageManager(state.sharedStorage, this);

            ConstructionStorage = new ConstructionStorageSystem(this);

            ConstructionSystem = new ConstructionSystem(this, ConstructionStorage);
            DistributionSystem = new ItemDistributionSystem(this, systemReferences.timeManager);
            TransportGraphManager = new NewTransportGraphManager(this);
            WallsConnectionManager = new WallsConnectionManager(this);
            TransportSystem = new NewTransportSystem(state.transportState, this, this.TransportGraphManager);
            HarvesterTransportSystem = new HarvesterTransportSystem(this);
            BuildOnObjectManager = new BuildOnObjectManager(this);
            HealthRestoreSystem = new HealthRestoreSystem(this);
            LootPickupSystem = new LootPickupSystem(state.lootPickupSystem, this);

            BlockedTilesManager = new BlockedTilesManager(this);

            EnemySpawnSystem = new EnemyRaidSystem(state.spawnSystem, this, systemReferences.timeManager, BlockedTilesManager);
            SpawnerObjectsSystem = new SpawnerObjectsSystem(this, BlockedTilesManager, DisableSystem);
            AiSystem = new TurretAiSystem(this);
            AttackSystem = new AttackSystem(this);
            FlowFieldsManager = new FlowFieldsManager(this, BlockedTilesManager);
            JumpPointSearchManager = new JumpPointSearchManager(this, BlockedTilesManager);

            GroupMoveSystem = new GroupMoveSystem(this, BlockedTilesManager);
            // The raid AI gets one target, the center tile, computed with integer division. For
            // example, a 64x48 map gives (32, 24), and an odd width of 65 still gives x = 32.
            RaidAiSystem = new RaidAiSystem(state.raidAiSystem, this, new List<GridPosition>() { new GridPosition(Size.x / 2, Size.y / 2) });
            EnemyDefensiveAiSystem = new EnemyDefensiveAiSystem(this, TypesManager.Instance);
            PlayerAiSystem = new PlayerCharacterAiSystem(this, this.BlockedTilesManager, TypesManager.Instance);

            // The grid takes its dimensions from state.terrainIds, not from Size. Each stored id
            // is resolved to its TerrainType through TypesManager.Instance.GetById.
            this.terrains = new TerrainType[state.terrainIds.GetLength(0), state.terrainIds.GetLength(1)];

            for (int i = 0; i < state.terrainIds.GetLength(0); i++)
            {
                for (int j = 0; j < state.terrainIds.GetLength(1); j++)
                {
                    this.terrains[i, j] = TypesManager.Instance.GetById<TerrainType>(state.terrainIds[i, j]);
                }
            }
        }

        /// <summary>
        /// Objects, units and transport carts are cached first. InitAfterCaching then runs on both
        /// entity managers and raises IsFinishedCaching. UpgradesManager is told last, after both
        /// managers have finished their post-cache setup.
        /// </summary>
        private void CacheObjects()
        {
            this.ObjectsManager.CacheObjects();
            this.UnitsManager.CacheObjects();
            this.TransportSystem.CacheCarts();

            this.InitAfterCaching();
            this.UpgradesManager.ObjectsCached();
        }

        /// <summary>
        /// The two managers are initialised before the flag is set, so any code that checks
        /// IsFinishedCaching sees both of them ready.
        /// </summary>
        public void InitAfterCaching()
        {
            ObjectsManager.InitAfterCaching();
            UnitsManager.InitAfterCaching();

            this.IsFinishedCaching = true;
        }

        /// <summary>
        /// No duplicate check is made. An entity queued twice is passed to RemoveMapEntity twice
        /// when the queue is flushed.
        /// </summary>
        public void RemoveMapEntityDelayed(MapEntity entity)
        {
            delayedRemoves.Add(entity);
        }

        /// <summary>
        /// Dispatches on the runtime type, checking Unit before MapObject. Any other type is logged
        /// as an exception rather than thrown, so the caller continues and nothing is removed.
        /// </summary>
        public void RemoveMapEntity(MapEntity entity)
        {
            if (entity is Unit)
            {
                this.RemoveUnit(entity as Unit);
            }
            else if (entity is MapObject)
            {
                this.RemoveMapObject(entity as MapObject);
            }
            else
            {
                Debug.LogException(new LoggedException($"Trying to remove map entity that is not supported of type: {entity.GetType()}"));
            }
        }

        public MapObject AddMapObject(MapObjectState objState)
        {
            return ObjectsManager.AddObject(objState);
        }

        public void RemoveMapObject(MapObject obj)
        {
            ObjectsManager.RemoveObject(obj);
        }

        public Unit AddUnit(UnitState unitState)
        {
            return UnitsManager.AddObject(unitState);
        }

        public void RemoveUnit(Unit unit)
        {
            this.UnitsManager.RemoveObject(unit);
        }

        protected void DispatchTerrainChanged()
        {
            onTerrainsChanged?.Invoke();
        }

        /// <summary>
        /// Plain array indexing. Coordinates outside the grid throw IndexOutOfRangeException, so
        /// callers should check IsInBounds first.
        /// </summary>
        public TerrainType GetTerrainIntile(int tileX, int tileY)
        {
            return this.terrains[tileX, tileY];
        }

        /// <summary>
        /// The systems run in this fixed order each tick. Moving a call changes whether later
        /// systems see its effects in the same tick or only in the next one.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            this.PowerSystem.Simulate(deltaTime);
            this.HealthRestoreSystem.Simulate(deltaTime, unscaledTime);
            this.TransportGraphManager.Simulate(deltaTime);
            this.WallsConnectionManager.Simulate(deltaTime);
            this.TransportSystem.Simulate(deltaTime);
            this.HarvesterTransportSystem.Simulate(deltaTime, unscaledTime);
            LootPickupSystem.Simulate(deltaTime, unscaledTime);
            this.UpkeepSystem.Simulate(deltaTime, unscaledTime);
            this.ProductionSystem.Simulate(deltaTime, unscaledTime);
            this.ResearchSystem.Simulate(deltaTime, unscaledTime);
            this.ShieldWinSystem.Simulate(deltaTime, unscaledTime);
            this.ConstructionSystem.Simulate(deltaTime, this);
            this.BlockedTilesManager.Simulate(deltaTime, unscaledTime);
            CityManager.Simulate(deltaTime, unscaledTime);
            this.AiSystem.Simulate(deltaTime);
            AttackSystem.Simulate(deltaTime);
            EnemySpawnSystem.Simulate(deltaTime, unscaledTime);
            this.SpawnerObjectsSystem.Simulate(deltaTime, unscaledTime);
            this.RaidAiSystem.Simulate(deltaTime);
            this.EnemyDefensiveAiSystem.Simulate(deltaTime);
            this.PlayerAiSystem.Simulate(deltaTime, unscaledTime);
            this.GroupMoveSystem.Simulate(deltaTime);
            this.CitizenDisplayManager.Simulate(deltaTime, unscaledTime);

            // Pending removals are applied after every system has run and before the
            // command-center check. A command center queued for removal this tick therefore
            // triggers game over in the same tick.
            DoRemoveDelayed();

            // The command-center type is looked up by its config key on every tick. SetGameOver is
            // called on every tick in which no object of that type exists.
            var cmd = TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectCommandCenter);
            if (this.ObjectsManager.GetObjectsOfType(cmd).IsEmpty())
            {
                SystemsManager.Instance.SetGameOver();
            }
        }

        /// <summary>
        /// Removal code reached from RemoveMapEntity must not call RemoveMapEntityDelayed. Adding
        /// to the list while this foreach walks it throws InvalidOperationException.
        /// </summary>
        protected void DoRemoveDelayed()
        {
            foreach (var entity in delayedRemoves)
            {
                this.RemoveMapEntity(entity);
            }
            delayedRemoves.Clear();
        }

        public bool IsInBounds(GridPosition pos)
        {
            return IsInBounds(pos.x, pos.y);
        }

        /// <summary>
        /// Bounds come from state.size and are checked by MapUtils.IsInBounds.
        /// </summary>
        public bool IsInBounds(int x, int y)
        {
            return MapUtils.IsInBounds(x, y, state.size.x, state.size.y);
        }

        /// <summary>
        /// Routes the reference to the manager that owns its entity kind. A null reference or an
        /// entity type other than MapObject or Unit yields null.
        /// </summary>
        public T GetComponentFromRef<T>(MapEntityComponentRefState reference) where T : class, IMapEntityComponent
        {
            if (reference == null)
            { //can be a reference to a scene object that is null
                return null;
            }
            if (reference.entityType == MapEntityClassEnum.MapObject)
            {
                return this.ObjectsManager.GetComponentFromRef<T>(reference);
            }
            else if (reference.entityType == MapEntityClassEnum.Unit)
            {
                return this.UnitsManager.GetComponentFromRef<T>(reference);
            }
            return null;
        }

        /// <summary>
        /// The double cast through object lets the manager's result be returned as T. A found
        /// entity that is not a T makes the cast throw InvalidCastException, while a null lookup
        /// result simply comes back as null.
        /// </summary>
        public T GetObjectFromRef<T>(MapEntityComponentRefState reference) where T : MapEntity
        {
            if (reference == null)
            { //can be a reference to a scene object that is null
                return null;
            }

            if (reference.entityType == MapEntityClassEnum.MapObject)
            {
                return (T)(object)this.ObjectsManager.GetObjectById(reference.objectId);
            }
            else if (reference.entityType == MapEntityClassEnum.Unit)
            {
                return (T)(object)this.UnitsManager.GetObjectById(reference.objectId);
            }
            return null;
        }

        /// <summary>
        /// Checks MapObject before Unit. For any other type it logs the exception and returns null,
        /// so callers must be ready for null.
        /// </summary>
        public IMapEntityManager GetEntityManager(MapEntity entity)
        {
            if (entity is MapObject)
            {
                return ObjectsManager;
            }
            else if (entity is Unit)
            {
                return UnitsManager;
            }

            Debug.LogException(new LoggedException($"Trying to get manager for entity that is not supported of type: {entity.GetType()}"));
            return null;
        }

        /// <summary>
        /// Returns the types of the objects in the tile, followed by the tile's terrain type, all
        /// as IHasTags so callers can test tags the same way for each. Because the terrain is
        /// always appended, the result has at least one entry, and pos must be in bounds.
        /// </summary>
        public IEnumerable<IHasTags> GetPossibleBlockersInTile(GridPosition pos)
        {
            var objs = new List<IHasTags>(this.ObjectsManager.GetObjectsInTile(pos).Select(x => x.Type).Cast<IHasTags>());
            objs.Add(this.terrains[pos.x, pos.y]);
            return objs;
        }

        /// <summary>
        /// Each entry updates both the type grid and the saved id. onTerrainsChanged fires once,
        /// after all entries are applied, and it fires even when the dictionary is empty.
        /// </summary>
        public void SetTerrains(Dictionary<GridPosition, TerrainType> changedTerrains)
        {
            foreach (var terrain in changedTerrains)
            {
                var pos = terrain.Key;
                this.terrains[pos.x, pos.y] = terrain.Value;
                this.state.terrainIds[pos.x, pos.y] = terrain.Value.Id;
            }
            this.DispatchTerrainChanged();
        }

        /// <summary>
        /// Loops over Size, not over the dimensions of the argument. terrainIds must therefore be
        /// at least Size.x by Size.y. Each id is both resolved into the grid and copied into the
        /// state.
        /// </summary>
        public void SetTerrains(int[,] terrainIds)
        {
            for (int i = 0; i < Size.x; i++)
            {
                for (int j = 0; j < Size.y; j++)
                {
                    terrains[i, j] = TypesManager.GetByIdWithNull<TerrainType>(terrainIds[i, j]);
                    this.state.terrainIds[i, j] = terrainIds[i, j];
                }
            }
            DispatchTerrainChanged();
        }

        /// <summary>
        /// Flushes queued removals so the saved state doesn't include entities that were already
        /// scheduled for removal.
        /// </summary>
        public void BeforeSavingGame()
        {
            DoRemoveDelayed();
        }

        /// <summary>
        /// Writes the island data into the state so it is saved, then rebuilds the IslandsMap
        /// wrapper from that same data.
        /// </summary>
        public void SetIslandsMap(IslandsMap.State islandsMapState)
        {
            this.state.islandsMapState = islandsMapState;
            IslandsMap = new IslandsMap(islandsMapState);
        }

        /// <summary>
        /// Generates a fresh plan from the definitions, using the current GenParams map difficulty,
        /// and hands it to the enemy raid system. GenParams must be set first.
        /// </summary>
        public void SetRaidPlan(RaidPlanDefs raidDefs)
        {
            EnemySpawnSystem.SetRaidPlan(raidDefs.GenerateRaidPlan(this.GenParams.mapDifficulty));
        }

        /// <summary>
        /// Stores a CreationState in the save. On load, the constructor rebuilds GenParams from it
        /// through MapGenParams.GenerateParams when no params are passed in.
        /// </summary>
        public void SetGenParams(MapGenParams genParams)
        {
            this.state.genParams = new MapGenParams.CreationState(genParams);
            this.GenParams = genParams;
        }

        public void NewMapGenerated()
        {
            LootPickupSystem.NewMapGenerated();
        }
    }
}
