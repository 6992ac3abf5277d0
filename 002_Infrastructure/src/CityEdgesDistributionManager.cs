using System.Collections.Generic;
using System.Linq;
using RalsaNo;
using RalsaNo.State;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Keeps the rim of the city dressed: every tile outside the city that touches a city tile
    /// (sides or corners) holds one edge object of type "city.edges.object", whose
    /// MapObjectComponentEdgeDisplay is given the directions of its city neighbours and so picks
    /// its shape. The edge objects are map objects saved with the map; after the city area
    /// changes, the affected tiles are brought up to date on the next frame.
    /// </summary>
    public class CityEdgesDistributionManager : MonoBehaviour
    {
        protected MapInstance map;
        protected CityAreaManager cityArea;
        protected MapObjectType edgeType;
        protected HashSet<GridPosition> dirtyTiles = new HashSet<GridPosition>();

        public static CityEdgesDistributionManager Create(Transform parent, MapInstance map, CityAreaManager cityArea)
        {
            var manager = new GameObject("CityEdgesDistributionManager").AddComponent<CityEdgesDistributionManager>();
            manager.transform.SetParent(parent);
            manager.Initialize(map, cityArea);
            return manager;
        }

        public void Initialize(MapInstance map, CityAreaManager cityArea)
        {
            this.map = map;
            this.cityArea = cityArea;
            edgeType = GameConfig.Config.GetValue<MapObjectType>("city.edges.object");

            cityArea.onCityTileChanged += CityTileChanged;

            // The whole rim is checked once, so a save from before a data change is corrected.
            foreach (var tile in cityArea.CityTiles)
            {
                MarkAround(tile);
            }
            foreach (var edge in map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentEdgeDisplay>())
            {
                dirtyTiles.Add(edge.MapObject.CenterPosition.ToGridPosition());
            }
        }

        private void OnDestroy()
        {
            if (cityArea != null)
            {
                cityArea.onCityTileChanged -= CityTileChanged;
            }
        }

        private void Update()
        {
            if (dirtyTiles.Count == 0)
            {
                return;
            }

            var tiles = dirtyTiles.ToArray();
            dirtyTiles.Clear();
            foreach (var tile in tiles)
            {
                UpdateTile(tile);
            }
        }

        protected void CityTileChanged(GridPosition tile, bool isCity)
        {
            MarkAround(tile);
        }

        protected void MarkAround(GridPosition tile)
        {
            dirtyTiles.Add(tile);
            foreach (var offset in MapSearcher.directionOffsets)
            {
                dirtyTiles.Add(tile + offset);
            }
        }

        /// <summary>
        /// Replaces the tile's edge object when the wanted directions differ from the shown ones.
        /// </summary>
        protected void UpdateTile(GridPosition tile)
        {
            if (!map.IsInBounds(tile))
            {
                return;
            }

            var wanted = GetCityNeighbours(tile);
            var existing = map.ObjectsManager.GetComponentsInTile<MapObjectComponentEdgeDisplay>(tile).ToArray();
            if (existing.Length == 1 && existing[0].Directions.Equals(wanted))
            {
                return;
            }

            foreach (var edge in existing)
            {
                map.RemoveMapObject(edge.MapObject);
            }

            if (wanted.ConnectionsCount == 0)
            {
                return;
            }

            var edgeState = new MapObjectComponentEdgeDisplayState(wanted, MapObjectComponentEdgeDisplay.GetIndexForConnections(wanted), 1);
            map.AddMapObject(edgeType.CreateObjectState(tile.ToWorldCenter(), 0, new GameComponentState[] { edgeState }));
        }

        /// <summary>
        /// Directions from the tile to its city neighbours; none for a city tile itself.
        /// </summary>
        protected ConnectionDirections GetCityNeighbours(GridPosition tile)
        {
            var directions = new ConnectionDirections();
            if (cityArea.IsCityTile(tile))
            {
                return directions;
            }

            for (int i = 0; i < MapSearcher.directionOffsets.Length; i++)
            {
                if (cityArea.IsCityTile(tile + MapSearcher.directionOffsets[i]))
                {
                    directions = directions.Add(i);
                }
            }

            return directions;
        }
    }
}
