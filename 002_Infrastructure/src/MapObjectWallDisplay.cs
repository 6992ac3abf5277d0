using System.Collections.Generic;
using System.Linq;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Display of wall pieces: the prefab and its turn are chosen from which of the four
    /// neighbours the piece connects to. Config "connected-prefabs" maps each shape
    /// (Straight, T, L, Plus, OneWay, NoConnections) to a prefab under Prefabs/MapObjects; a shape
    /// without an entry uses "prefab". Decoration for WallConnectedPrefabDisplayManager:
    /// "extra-sheets" (plates between pieces, with "extra-sheet-height" and "extras-rotation"
    /// ranges), "poles" and "pole-rotate-corners"; sheets and poles live in
    /// Prefabs/MapObjects/Walls.
    /// </summary>
    public class MapObjectWallDisplay : MapObjectPrefabDisplay, IConnectedObjectDisplayDefinition
    {
        protected Dictionary<ConnectedTypeEnum, string> connectedPrefabs = new Dictionary<ConnectedTypeEnum, string>();

        public GameObject[] ExtraSheetPrefabs { get; protected set; }
        public Vector2 ExtraSheetHeightRange { get; protected set; }
        public RangeValue[] ExtrasRotation { get; protected set; }
        public string[] PolePrefabs { get; protected set; }
        public bool PoleRotateCorners { get; protected set; }

        public MapObjectWallDisplay(MapObjectType type, ConfigEntity config) : base(type, config)
        {
            foreach (var pair in ConfigUtils.ParseDictionary<string>(config, "connected-prefabs"))
            {
                connectedPrefabs[(ConnectedTypeEnum)System.Enum.Parse(typeof(ConnectedTypeEnum), pair.Key)] = "MapObjects/" + pair.Value;
            }
            ExtraSheetPrefabs = config.GetValueOrDefault("extra-sheets", new List<string>())
                .Select(x => ResourceLoader<GameObject>.GetResource("Prefabs/MapObjects/Walls", x)).ToArray();
            ExtraSheetHeightRange = config.GetValueOrDefault("extra-sheet-height", Vector2.zero);
            ExtrasRotation = config.GetValueOrDefault("extras-rotation", new List<RangeValue> { new RangeValue(0) }).ToArray();
            PolePrefabs = config.GetValueOrDefault("poles", new List<string>()).ToArray();
            PoleRotateCorners = config.GetValueOrDefault("pole-rotate-corners", false);
        }

        public GridPosition GetGridPosition(MapObject obj)
        {
            return obj.CenterPosition.ToGridPosition();
        }

        /// <summary>
        /// Directions 0..3 are the four sides; a turn of i * 90 degrees faces side i. One side
        /// faces it, a straight piece faces 0 or 1, an L faces the first of its two sides going
        /// round, a T faces away from its open side.
        /// </summary>
        public void GetDisplayFromConnections(ConnectionDirections connections, out string prefabName, out Vector3 euler)
        {
            var on = new bool[4];
            int count = 0;
            for (int i = 0; i < 4; i++)
            {
                on[i] = connections.IsOn(i);
                if (on[i])
                {
                    count++;
                }
            }

            ConnectedTypeEnum shape = ConnectedTypeEnum.NoConnections;
            int turn = 0;
            switch (count)
            {
                case 1:
                    shape = ConnectedTypeEnum.OneWay;
                    turn = System.Array.IndexOf(on, true);
                    break;
                case 2:
                    if (on[0] == on[2])
                    {
                        shape = ConnectedTypeEnum.Straight;
                        turn = on[0] ? 0 : 1;
                    }
                    else
                    {
                        shape = ConnectedTypeEnum.L;
                        turn = Enumerable.Range(0, 4).First(i => on[i] && on[(i + 1) % 4]);
                    }
                    break;
                case 3:
                    shape = ConnectedTypeEnum.T;
                    turn = (System.Array.IndexOf(on, false) + 2) % 4;
                    break;
                case 4:
                    shape = ConnectedTypeEnum.Plus;
                    break;
            }
            prefabName = connectedPrefabs.GetOrDefault(shape, this.prefabName);
            euler = new Vector3(0, turn * 90, 0);
        }
    }
}
