using RalsaNo;

namespace Infrastructure
{
    /// <summary>
    /// Default display of map objects: their prefab lives in Prefabs/MapObjects.
    /// </summary>
    public class MapObjectPrefabDisplay : MapEntityPrefabDisplay
    {
        public MapObjectPrefabDisplay(MapObjectType type, ConfigEntity config) : base(type, config)
        {
            // Keeps a missing prefab null instead of turning it into "MapObjects/".
            if (prefabName != null)
            {
                prefabName = "MapObjects/" + prefabName;
            }
        }
    }
}
