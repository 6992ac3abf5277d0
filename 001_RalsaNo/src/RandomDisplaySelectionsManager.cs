/*
 * Remembers which random prefab or texture option each map entity got, keyed by entity id, so the
 * same entity shows the same option on every request. The State it edits is marked serializable.
 * The constructor registers itself as the static Instance and hooks entity removal in the objects
 * and units managers, plus game loading. Entries are created on first request, dropped when their
 * entity is removed, and all cleared after loading a save made by another build.
 */
using System;
using System.Collections.Generic;

namespace RalsaNo
{
    public class RandomDisplaySelectionsManager
    {
        protected MapInstance map;
        protected State state;

        public static RandomDisplaySelectionsManager Instance { get; protected set; }

        public RandomDisplaySelectionsManager(MapInstance map, State state)
        {
            this.map = map;
            this.state = state;
            this.map.ObjectsManager.onEntityRemoved += EntityRemoved;
            this.map.UnitsManager.onEntityRemoved += EntityRemoved;
            Instance = this;
            PubsubManager.Instance.onGameLoaded += OnGameLoaded;
        }

        public int GetRandomPrefab(MapEntity obj, MapObjectRandomPrefabDisplay display)
        {
            // The first request stores the drawn option. Later requests for the same id return it
            // without drawing again.
            if (state.prefabNames.ContainsKey(obj.EntityId))
                return state.prefabNames[obj.EntityId];
            else return state.prefabNames[obj.EntityId] = display.GetRandomPrefabOption();
        }

        public int GetRandomTexture(MapEntity obj, MapObjectRandomTextureDisplay display)
        {
            if (state.textureNames.ContainsKey(obj.EntityId))
                return state.textureNames[obj.EntityId];
            else return state.textureNames[obj.EntityId] = display.GetRandomTextureOption();
        }

        public void OnGameLoaded()
        {
            // Any mismatch between the loaded save's build number and the running build drops
            // every stored choice, so each option is drawn anew on its next request.
            if (SaveGameSystem.LastLoadedBuildNumber != GameConfig.VersionBuildNumber)
            {
                state.prefabNames.Clear();
                state.textureNames.Clear();
            }
        }

        protected void EntityRemoved(MapEntity entity)
        {
            // Both maps are cleared for the id. Removing an id that was never stored does nothing.
            state.prefabNames.Remove(entity.EntityId);
            state.textureNames.Remove(entity.EntityId);
        }

        [Serializable]
        public class State
        {
            public Dictionary<uint, int> prefabNames = new Dictionary<uint, int>();
            public Dictionary<uint, int> textureNames = new Dictionary<uint, int>();
        }
    }
}
