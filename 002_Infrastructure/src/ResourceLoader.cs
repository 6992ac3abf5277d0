using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Loads assets of type T from the Resources folders. A missing asset logs an error and
    /// gives null, unless it is marked optional, in which case null is returned silently (used to
    /// probe for assets that may or may not exist).
    /// </summary>
    public static class ResourceLoader<T> where T : Object
    {
        /// <summary>
        /// Loads the asset at the Resources path, e.g. "Prefabs/UI/Panels/JournalWindowPrefab".
        /// </summary>
        public static T GetResource(string path, bool optional = false)
        {
            T resource = Resources.Load<T>(path);
            if (resource == null && !optional)
            {
                Debug.LogError($"Missing resource {typeof(T).Name} at {path}");
            }
            return resource;
        }

        /// <summary>
        /// Loads the asset name from the folder, e.g. ("Sprites/Items", "item_fuel").
        /// </summary>
        public static T GetResource(string folder, string name, bool optional = false)
        {
            return GetResource(folder + "/" + name, optional);
        }
    }
}
