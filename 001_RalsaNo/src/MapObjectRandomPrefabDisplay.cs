using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// Map object display that picks one of several prefabs (config list "prefabs", under
    /// Prefabs/MapObjects) per object. The pick is kept by RandomDisplaySelectionsManager, so an
    /// object looks the same after saving and loading.
    /// </summary>
    public class MapObjectRandomPrefabDisplay : MapObjectPrefabDisplay
    {
        protected List<string> prefabOptions;

        public MapObjectRandomPrefabDisplay(MapObjectType type, ConfigEntity config) : base(type, config)
        {
            prefabOptions = config.GetValue<List<string>>("prefabs");
        }

        /// <summary>
        /// Where no object exists yet (build preview) the configured "prefab" is shown, or else the
        /// first option.
        /// </summary>
        public override string PlaceholderPrefabName => prefabName ?? "MapObjects/" + prefabOptions[0];

        public override string GetPrefabName(IDisplayedEntity obj)
        {
            int option = RandomDisplaySelectionsManager.Instance.GetRandomPrefab((MapEntity)obj, this);
            return "MapObjects/" + prefabOptions[option];
        }

        public int GetRandomPrefabOption()
        {
            return UnityEngine.Random.Range(0, prefabOptions.Count);
        }
    }
}
