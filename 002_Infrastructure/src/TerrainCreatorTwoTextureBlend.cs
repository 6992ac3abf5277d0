using System.Collections.Generic;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Builds the ground of a map: one mesh per terrain type covering that type's tiles, drawn
    /// with two textures, the terrain's texture ("_MainTex", repeating every TilesPerTexture
    /// tiles) and its normal map ("_BumpMap"). Higher TerrainPriority draws on
    /// top. While creatingMinimapTexture is set the minimap textures are used and the meshes go
    /// on the minimap layer (GameUtils.CreateTerrainObjectFromMesh).
    /// </summary>
    public class TerrainCreatorTwoTextureBlend
    {
        public static bool creatingMinimapTexture;

        protected MapInstance map;

        protected TerrainCreatorTwoTextureBlend(MapInstance map)
        {
            this.map = map;
        }

        public static TerrainCreatorTwoTextureBlend Create(MapInstance map)
        {
            return new TerrainCreatorTwoTextureBlend(map);
        }

        /// <summary>
        /// Returns the root object holding one child per terrain type.
        /// </summary>
        public GameObject CreateTerrains()
        {
            var root = new GameObject(creatingMinimapTexture ? "MinimapTerrain" : "Terrain");
            var tilesPerType = new Dictionary<TerrainType, List<GridPosition>>();
            for (int x = 0; x < map.Size.x; x++)
            {
                for (int y = 0; y < map.Size.y; y++)
                {
                    var terrain = map.GetTerrainIntile(x, y);
                    if (terrain != null)
                    {
                        tilesPerType.GetOrAddNew(terrain).Add(new GridPosition(x, y));
                    }
                }
            }
            foreach (var pair in tilesPerType)
            {
                GameUtils.CreateTerrainObjectFromMesh(CreateMesh(pair.Key, pair.Value), "Terrain " + pair.Key.Key,
                    CreateMaterial(pair.Key), Vector3.zero, pair.Key.TerrainPriority, root.transform);
            }
            return root;
        }

        /// <summary>
        /// Two triangles per tile, spanning the tile's corners in world space.
        /// </summary>
        protected Mesh CreateMesh(TerrainType terrain, List<GridPosition> tiles)
        {
            var vertices = new Vector3[tiles.Count * 4];
            var uv = new Vector2[tiles.Count * 4];
            var triangles = new int[tiles.Count * 6];
            float uvScale = 1f / terrain.TilesPerTexture;
            for (int i = 0; i < tiles.Count; i++)
            {
                var corner = tiles[i].ToWorldPosition();
                for (int c = 0; c < 4; c++)
                {
                    float dx = c == 1 || c == 2 ? 1 : 0;
                    float dy = c >= 2 ? 1 : 0;
                    vertices[i * 4 + c] = new WorldPosition(corner.x + dx, corner.y + dy).ToVector3();
                    uv[i * 4 + c] = new Vector2((tiles[i].x + dx) * uvScale, (tiles[i].y + dy) * uvScale);
                }
                triangles[i * 6] = i * 4;
                triangles[i * 6 + 1] = i * 4 + 2;
                triangles[i * 6 + 2] = i * 4 + 1;
                triangles[i * 6 + 3] = i * 4;
                triangles[i * 6 + 4] = i * 4 + 3;
                triangles[i * 6 + 5] = i * 4 + 2;
            }
            return new Mesh { vertices = vertices, uv = uv, triangles = triangles };
        }

        protected Material CreateMaterial(TerrainType terrain)
        {
            var material = new Material(ResourceLoader<Material>.GetResource("Materials", "TerrainTwoTextureBlendMat"));
            var textureName = creatingMinimapTexture ? terrain.MinimapTextureName : terrain.TextureName;
            material.SetTexture("_MainTex", ResourceLoader<Texture2D>.GetResource("Textures/Terrains", textureName));
            if (!creatingMinimapTexture && !string.IsNullOrEmpty(terrain.NormalName))
            {
                material.SetTexture("_BumpMap", ResourceLoader<Texture2D>.GetResource("Textures/Terrains", terrain.NormalName));
            }
            return material;
        }
    }
}
