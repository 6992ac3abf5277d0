/*
 * Keeps a registry from each displayed entity to its map-entity script. Callers fill and empty it
 * through EntityScriptAdded and EntityScriptRemoved. Create builds a child GameObject carrying the
 * component and stores the map. Lookups go through GetOrDefault rather than the indexer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class MapEntityScriptManager : MonoBehaviour
    {
        protected Dictionary<IDisplayedEntity, IMapEntityScript> mapEntities = new Dictionary<IDisplayedEntity, IMapEntityScript>();
        public Action<IDisplayedEntity> onEntityRemoved;
        protected MapInstance map;

        public IEnumerable<KeyValuePair<IDisplayedEntity, IMapEntityScript>> AllScripts { get { return mapEntities; } }

        void OnDestroy()
        {
            
        }

        public static MapEntityScriptManager Create(Transform parent, MapInstance map)
        {
            var component = new GameObject("MapEntityScriptManager").AddComponent<MapEntityScriptManager>();
            component.transform.SetParent(parent);
            component.Initialize(map);
            return component;
        }

        /// <summary>
        /// Initialize this object before use.
        /// </summary>
        public void Initialize(MapInstance map)
        {
            this.map = map;
        }

        public void EntityScriptAdded(IDisplayedEntity entity, IMapEntityScript script)
        {
            // Adding a second script for the same entity replaces the first instead of throwing.
            mapEntities[entity] = script;
        }

        public void EntityScriptRemoved(IDisplayedEntity entity)
        {
            // onEntityRemoved fires even when the entity was never registered, because the result
            // of Remove is ignored.
            mapEntities.Remove(entity);
            if (onEntityRemoved != null)
                onEntityRemoved(entity);
        }

        public IMapEntityScript GetMapEntityScript(IDisplayedEntity entity)
        {
            return mapEntities.GetOrDefault(entity);
        }
    }
}
