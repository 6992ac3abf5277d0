using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// Map object display that keeps one prefab but gives each object one of several textures
    /// (config list "textures", under Textures/MapEntities); the prefab needs MapEntityRendererRefs.
    /// The pick is kept by RandomDisplaySelectionsManager, so it survives saving and loading.
    /// </summary>
    public class MapObjectRandomTextureDisplay : MapObjectPrefabDisplay, IEntityRandomTextureDisplay
    {
        protected List<string> textureOptions;

        public MapObjectRandomTextureDisplay(MapObjectType type, ConfigEntity config) : base(type, config)
        {
            textureOptions = config.GetValue<List<string>>("textures");
        }

        public string GetTextureName(IDisplayedEntity obj)
        {
            int option = RandomDisplaySelectionsManager.Instance.GetRandomTexture((MapEntity)obj, this);
            return textureOptions[option];
        }

        public int GetRandomTextureOption()
        {
            return UnityEngine.Random.Range(0, textureOptions.Count);
        }
    }
}
