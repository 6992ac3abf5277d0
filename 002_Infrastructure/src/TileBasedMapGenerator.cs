using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
    /// <summary>
    /// Generates a map of size x size tiles by running the steps its mapgen config lists, in the
    /// listed order, over shared named data. The config holds a "steps" entity; each child is one
    /// step's config, whose "class" names a TileMapGenStep subclass taking
    /// (TileBasedMapGenerator, ConfigEntity). A step reads its inputs from the data by the names
    /// its config gives and writes its results back the same way, so the config wires the steps
    /// together. Steps are created just before they run, so their constructors may already read
    /// data that earlier steps wrote.
    /// </summary>
    public class TileBasedMapGenerator
    {
        /// <summary>
        /// Data name under which the generated map is expected when generation ends.
        /// </summary>
        public const string MapResultName = "~~mapresult~~";
        /// <summary>
        /// Data name of a set of tiles (HashSet&lt;GridPosition&gt;) that generation must keep
        /// walkable, such as an existing city.
        /// </summary>
        public const string CityPositionsName = "~~city-positions~~";

        /// <summary>
        /// Everything the steps share, by name; the generated map is under MapResultName.
        /// </summary>
        public Dictionary<string, object> mapData = new Dictionary<string, object>();

        protected ConfigEntity config;
        /// <summary>
        /// Types whose namespaces step class names are looked up in, after which Infrastructure's
        /// own namespace is tried. Infrastructure cannot name the game's steps itself, so the game
        /// passes one of its step types here.
        /// </summary>
        protected List<Type> layers;

        /// <summary>
        /// Map size in tiles.
        /// </summary>
        public GridPosition size { get; protected set; }
        /// <summary>
        /// The length that relative config values are fractions of: the map's side.
        /// </summary>
        public int sizeRef { get; protected set; }
        public TypesManager TypesManager { get; protected set; }
        /// <summary>
        /// Generator terrain ids shared by all steps of this generation.
        /// </summary>
        public TerrainMapper Terrains { get; protected set; } = new TerrainMapper();

        public TileBasedMapGenerator(ConfigEntity config, int mapSize, List<Type> layers, TypesManager typesManager)
        {
            this.config = config;
            this.layers = layers;
            this.size = new GridPosition(mapSize, mapSize);
            this.sizeRef = mapSize;
            this.TypesManager = typesManager;
        }

        public void SetData(string name, object value)
        {
            mapData[name] = value;
        }

        /// <summary>
        /// The data stored under the name; a missing name throws.
        /// </summary>
        public T GetData<T>(string name)
        {
            if (!mapData.TryGetValue(name, out var value))
            {
                throw new LoggedException("Map generation data missing: {0}", name);
            }
            return (T)value;
        }

        public bool HasData(string name)
        {
            return mapData.ContainsKey(name);
        }

        /// <summary>
        /// Runs every configured step in order; the result is this generator, its data filled.
        /// </summary>
        public TileBasedMapGenerator GenerateMap()
        {
            foreach (var stepConfig in config.GetChild("steps").GetChildEntities())
            {
                var stepClass = stepConfig.GetValue<string>(InfraConfigConstants.PropertyClass);
                var stepType = FindStepType(stepClass);
                var step = (TileMapGenStep)Activator.CreateInstance(stepType, this, stepConfig);
                step.PerformStep();
            }
            return this;
        }

        /// <summary>
        /// A step class by name: a full name, or a short name in the namespace of one of the
        /// layer types or of TileMapGenStep.
        /// </summary>
        protected Type FindStepType(string className)
        {
            foreach (var baseType in layers.Append(typeof(TileMapGenStep)))
            {
                var type = baseType.Assembly.GetType(className) ?? baseType.Assembly.GetType(baseType.Namespace + "." + className);
                if (type != null && typeof(TileMapGenStep).IsAssignableFrom(type))
                {
                    return type;
                }
            }
            throw new LoggedException("Unknown map generation step class: {0}", className);
        }

        /// <summary>
        /// Hands out generator terrain ids for terrain type keys, one id per key, in the order
        /// keys are first asked for. Steps that write terrain grids ask for the ids of their
        /// terrains; the steps that build the map turn them back into terrain types.
        /// </summary>
        public class TerrainMapper
        {
            protected Dictionary<string, int> ids = new Dictionary<string, int>();

            /// <summary>
            /// The id of the terrain key, made on first use.
            /// </summary>
            public int GetId(string terrainKey)
            {
                if (!ids.TryGetValue(terrainKey, out int id))
                {
                    id = ids.Count;
                    ids[terrainKey] = id;
                }
                return id;
            }

            /// <summary>
            /// Every terrain key with its id.
            /// </summary>
            public IEnumerable<KeyValuePair<string, int>> GetAllMappings()
            {
                return ids;
            }
        }
    }
}
