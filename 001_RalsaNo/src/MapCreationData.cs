/*
 * Captures a map's terrain, placed objects, units, rail connections and transport access points
 * into a serializable snapshot, saves and loads it with BinaryFormatter under the MapSaves folder,
 * and rebuilds a city map from it. CreateData fills the snapshot from a live MapInstance;
 * CreateCityMapFromData goes the other way, resolving the stored type keys through TypesManager.
 * Types are saved by key string rather than runtime id, and terrain uses a palette so the grid
 * stores indices into terrainIds. The whole state travels as one "mapCreationState" value through
 * ISerializable.
 */
using System.IO;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using Infrastructure;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo {
    [System.Serializable]
    public class MapCreationData : ISerializable {
        /// <summary>
        /// Relative path, so it resolves against the process working directory.
        /// </summary>
        static protected string saveDir = "MapSaves";

        [System.Serializable]
        public class MapCreationDataState {
            public GridPosition size;

            public int[,] terrains;
            /// <summary>
            /// Palette of terrain keys; each cell of terrains holds an index into it.
            /// </summary>
            public string[] terrainIds;

            public Dictionary<string, ObjectData[]> objects;
            public Dictionary<string, UnitData[]> units;

            /// <summary>
            /// Each pair is a transport node position and one of its destinations.
            /// </summary>
            public HashSet<KeyValuePair<GridPosition, GridPosition>> railConnections;
            /// <summary>
            /// Each entry maps the position items leave from to the position they enter and the
            /// slot's item-type id, or -1 when the slot has none.
            /// </summary>
            public HashSet<KeyValuePair<GridPosition, KeyValuePair<GridPosition, int>>> accessPoints;
        }

        [System.Serializable]
        public struct ObjectData {
            public WorldPosition worldPosition;
            public int rotation;
        }

        [System.Serializable]
        public struct UnitData {
            public WorldPosition worldPosition;
        }

        protected MapCreationDataState state;

        public static List<string> GetAllFiles() {
            var files = new List<string>();
            if (!Directory.Exists(saveDir)) {
                return files;
            }
            // Returns bare file names, which GetFilePath turns back into paths under saveDir.
            return Directory.GetFiles(saveDir).Select(Path.GetFileName).ToList();
        }

        protected static string GetFilePath(string filename) {
            return saveDir + Path.DirectorySeparatorChar + filename;
        }
		
        public static MapCreationData CreateData(MapInstance map) {
            var data = new MapCreationData();
            data.Initialize(map);
            return data;
		}

        public MapInstance CreateCityMapFromData(SystemsManager systemsManager) {
            var terrains = new int[state.size.x, state.size.y];
            // Maps each saved palette index to the terrain id in the current type registry, so
            // saved files survive id changes as long as the keys exist.
            var terrainIdMap = new Dictionary<int, int>();
            for (int i = 0; i < state.terrainIds.Length; i++) {
                terrainIdMap[i] = TypesManager.Instance.GetByKey<TerrainType>(state.terrainIds[i]).Id;
			}
            for (int x = 0; x < state.size.x; x++) {
                for (int y = 0; y < state.size.y; y++) {
                    terrains[x, y] = terrainIdMap[state.terrains[x, y]];
				}
			}
            // Only terrain, objects and units are applied when rebuilding.
            MapInstance map = systemsManager.MapManager.CreateCityMap(state.size, terrains, null);

            foreach (var objPair in state.objects) {
                var type = TypesManager.Instance.GetByKey<MapObjectType>(objPair.Key);
                foreach (var obj in objPair.Value) {
                    map.AddMapObject(type.CreateObjectState(obj.worldPosition, obj.rotation));
				}
			}

            foreach (var unitsPair in state.units) {
                var type = TypesManager.Instance.GetByKey<UnitType>(unitsPair.Key);
                foreach (var unit in unitsPair.Value) {
                    map.AddUnit(type.CreateUnitState(unit.worldPosition));
				}
			}

            return map;
		}

        /// <summary>
        /// Private so instances come only from CreateData or from deserialization.
        /// </summary>
        private MapCreationData() {
        }

        private void Initialize(MapInstance map) {
            state = new MapCreationDataState();
            state.size = map.Size;

            SetTerrains(map);
            SetObjects(map);
            SetUnits(map);
		}

        /// <summary>
        /// Builds the palette in first-seen order, scanning x then y; e.g. cells grass, water,
        /// grass store 0, 1, 0 with terrainIds holding the grass and water keys.
        /// </summary>
        private void SetTerrains(MapInstance map) {
            state.terrains = new int[state.size.x, state.size.y];

            var terrainIds = new List<string>();
            var idMap = new Dictionary<TerrainType, int>();
            for (int x = 0; x < state.size.x; x++) {
                for (int y = 0; y < state.size.y; y++) {
                    TerrainType terrain = map.GetTerrainIntile(x, y);
                    if (!idMap.ContainsKey(terrain)) {
                        int id = terrainIds.Count;
                        idMap[terrain] = id;
                        terrainIds.Add(terrain.Key);
                    }
                    state.terrains[x, y] = idMap[terrain];
				}
			}
            state.terrainIds = terrainIds.ToArray();
		}

        private void SetObjects(MapInstance map) {
            var objectTypeMap = new Dictionary<MapObjectType, List<ObjectData>>();
            var railConnections = new HashSet<KeyValuePair<GridPosition, GridPosition>>();
            var accessPoints = new HashSet<KeyValuePair<GridPosition, KeyValuePair<GridPosition, int>>>();

            foreach (MapObject obj in map.ObjectsManager.Objects) {
                // Object types flagged IgnoreInMapGenData are left out entirely, including their
                // rail and access-point data.
                if (obj.Type.IgnoreInMapGenData) {
                    continue;
                }

                objectTypeMap.GetOrAddNew(obj.Type).Add(new ObjectData { 
                    worldPosition = obj.CenterPosition,
                    rotation = obj.Rotation
                });
                
                // Only the first transport component is used; each of its destinations becomes one
                // connection from its node position.
                var transportComp = obj.GetComponentsOfType<MapObjectComponentTransport>().FirstOrDefault();
                if (transportComp != null) {
                    GridPosition fromPosition = transportComp.NodePosition;
                    foreach (GridPosition toPosition in transportComp.GetDestinations()) {
                        railConnections.Add(new KeyValuePair<GridPosition, GridPosition>(fromPosition, toPosition));
                    }
                }

                var io = map.TransportSystem.InputOutputManager;
                var objSlots = io.GetObjSlots(obj);
                foreach(var slot in objSlots) {
                    // Orders each pair by flow: for an output slot items leave the object's
                    // closest tile and enter the slot position, for an input slot the reverse.
                    GridPosition input = slot.IsOutput ? slot.position : obj.GetClosestPosition(slot.position);
                    GridPosition output = slot.IsOutput ? obj.GetClosestPosition(slot.position) : slot.position;
                    int slotId = slot.ItemType?.Id ?? -1;
                    accessPoints.Add(new KeyValuePair<GridPosition, KeyValuePair<GridPosition, int>>(output, new KeyValuePair<GridPosition, int>(input, slotId)));
                }
            }
            
            // Keyed by each type's Key string so the file does not depend on runtime ids.
            state.objects = objectTypeMap.ToDictionary(x => x.Key.Key, x => x.Value.ToArray());
            state.railConnections = railConnections;
            state.accessPoints = accessPoints;
		}

        private void SetUnits(MapInstance map) {
            var unitTypeMap = new Dictionary<UnitType, List<UnitData>>();
            foreach (Unit unit in map.UnitsManager.Objects) {
                unitTypeMap.GetOrAddNew(unit.Type).Add(new UnitData { 
                    worldPosition = unit.CenterPosition
                });
            }
            
            state.units = unitTypeMap.ToDictionary(x => x.Key.Key, x => x.Value.ToArray());
		}

        public MapCreationData(SerializationInfo info, StreamingContext ctxt) {
            state = (MapCreationDataState) info.GetValue("mapCreationState", typeof(MapCreationDataState));
            Debug.Log("State is null: " + (state == null));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt) {
            info.AddValue("mapCreationState", state);
        }

        public void SaveToFile(string fileName) {
            string saveFilePath = GetFilePath(fileName);

            if (!Directory.Exists(saveDir)) {
                Directory.CreateDirectory(saveDir);
            }

            // FileMode.Create overwrites an existing file of the same name.
            Stream stream = File.Open(saveFilePath, FileMode.Create);
            var bformatter = new BinaryFormatter();
            // The same binder is set on save and load so both go through identical type
            // resolution.
            bformatter.Binder = new VersionDeserializationBinder();

            Debug.Log("Writing map creation data to disk");
            bformatter.Serialize(stream, this);
            stream.Close();
        }

        public static MapCreationData LoadFromFile(string fileName) {
            Stream stream = File.Open(GetFilePath(fileName), FileMode.Open);
            var bformatter = new BinaryFormatter();
            bformatter.Binder = new VersionDeserializationBinder();

            Debug.Log("Loading map creation data");
            // The as cast yields null when the stream holds some other type.
            var data = bformatter.Deserialize(stream) as MapCreationData;
            stream.Close();
            
            return data;
        }
    }
}
