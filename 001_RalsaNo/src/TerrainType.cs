/*
 * Terrain description loaded from config: texture, minimap and normal names, normal strength,
 * texture variation grid, tiling and priority.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class TerrainType : TypeBase
    {
        public string TextureName { get; private set; }
        public string MinimapTextureName { get; private set; }
        public string NormalName { get; private set; }
        public float NormalStrength { get; private set; }
        public GridPosition TextureVariations { get; private set; }
        public int TilesPerTexture { get; private set; }
        public int TerrainPriority { get; private set; }

        protected override string TypeConfigKey => "terrains";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            
            // Texture and minimap-texture are read without defaults. The other values fall back:
            // normal strength to 1, variations to GridPosition.One, and tiles per texture to 24.
            TextureName = configEntity.GetValue<string>(ConfigConstants.PropertyTexture);
            MinimapTextureName = configEntity.GetValue<string>("minimap-texture");
            NormalName = configEntity.GetValueOrDefault<string>(ConfigConstants.PropertyNormal);
            NormalStrength = configEntity.GetValueOrDefault<float>("normalstrength", 1f);
            TextureVariations = configEntity.GetValueOrDefault<GridPosition>("variations", GridPosition.One);
            TilesPerTexture= configEntity.GetValueOrDefault<int>("tilespertexture", 24);
            TerrainPriority = configEntity.GetValueOrDefault<int>(ConfigConstants.PropertyPriority);
        }
    }
}
