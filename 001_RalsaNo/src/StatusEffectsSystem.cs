/*
 * Tracks timed status effects on map entities and applies their modifiers while they last. Each
 * effect is a TemporaryModifierEntry backed by a serializable record in the shared State.entries
 * set. While active, an entry applies its modifiers through ModifiersManager, may spawn an effect
 * prefab, and, on the player unit, appears in DisplayedMechEffects and may loop a sound. Calls
 * made before the first Simulate are queued; that Simulate rebuilds entries from saved state,
 * sorts them and replays the queue. CityMapSet must run before Simulate, since Simulate uses the
 * map and the delayed component handler that it creates.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class StatusEffectsSystem
    {
        [Serializable]
        public class State
        {
            /// <summary>
            /// Saved records of all active entries. RemoveEntry takes a record out by the same
            /// object reference that GetState returns.
            /// </summary>
            public HashSet<TemporaryModifierEntry.State> entries = new HashSet<TemporaryModifierEntry.State>();
        }

        /// <summary>
        /// Holds only entries on the player unit whose effect is not Hidden. Simulate refreshes
        /// them every call so their countdown text stays current.
        /// </summary>
        public MyContainer<TemporaryModifierEntry> DisplayedMechEffects = new MyContainer<TemporaryModifierEntry>();

        protected State state;
        protected MapInstance map;
        protected ModifiersManager modifiersManager;

        protected DelayedAddRegister<MapEntityComponentModifiers> mapEntAddHandler;

        protected bool initialized;

        /// <summary>
        /// This index and effectsPerEntity below are kept in step by AddEntry and RemoveEntry.
        /// RemoveEntry drops a key once its set becomes empty.
        /// </summary>
        protected Dictionary<StatusEffectType, HashSet<MapEntity>> activeEffects = new Dictionary<StatusEffectType, HashSet<MapEntity>>();
        protected Dictionary<MapEntity, HashSet<StatusEffectType>> effectsPerEntity = new Dictionary<MapEntity, HashSet<StatusEffectType>>();

        /// <summary>
        /// Kept sorted by ascending EndTime so that Simulate only has to check the head for expiry.
        /// </summary>
        protected List<TemporaryModifierEntry> entries = new List<TemporaryModifierEntry>();
        protected Dictionary<TemporaryModifierEntry, GameObject> entryEffects = new Dictionary<TemporaryModifierEntry, GameObject>();

        /// <summary>
        /// Holds AddStatusEffect calls made before initialization; they are replayed once in the
        /// first Simulate.
        /// </summary>
        private List<StatAddClass> toAddOnInit = new List<StatAddClass>();

        public StatusEffectsSystem(State state, ModifiersManager modifiersManager)
        {
            this.state = state;
            this.modifiersManager = modifiersManager;

            PubsubManager.Instance.cityMapSet += CityMapSet;
        }

        /// <summary>
        /// If the entity already has this effect, no second entry is made: the existing end time
        /// can only grow, and the list is re-sorted. For example, an entry ending at 30 stays at 30
        /// when called with 25, and moves to 40 when called with 40.
        /// </summary>
        public void AddStatusEffect(MapEntity entity, float endTime, StatusEffectType statEffect)
        {
            if(!initialized)
            {
                toAddOnInit.Add(new StatAddClass() {entity = entity, endTime = endTime, statEffect = statEffect});
                return;
            }
            
            var active = activeEffects.GetOrDefault(statEffect);
            if (active?.Contains(entity) ?? false)
            {
                foreach(var entry in entries)
                {
                    if (entry.Entity == entity && entry.StatusEffect == statEffect)
                    {
                        entry.ExtendEndTime(endTime);
                        SortEntries();
                        return;
                    }
                }
                // The index says the effect is active, but no entry matches, so this is logged and
                // execution falls through to create a fresh entry.
                Utils.LogException("Can't find active effect {0} / {1}", statEffect.Key, entity.DebugName);
            }

            // The record goes into the saved set and is also wrapped in a live entry, so it
            // survives a save and is rebuilt on load.
            var newState = new TemporaryModifierEntry.State() { statusEffectId = statEffect.Id, entityRef = entity.GetObjectRef(), endTime = endTime };
            state.entries.Add(newState);

            var newEntry = new TemporaryModifierEntry(newState, map);
            Debug.Log("Added status effect to " + entity.DebugName + ": " + statEffect.Key + " / " + endTime);
            AddEntry(newEntry, true, true);
        }

        /// <summary>
        /// This does nothing when the entity does not have the effect.
        /// </summary>
        public void RemoveStatusEffect(MapEntity entity, StatusEffectType statEffect)
        {
            var active = activeEffects.GetOrDefault(statEffect);
            if (active?.Contains(entity) ?? false)
            {
                foreach(var entry in entries)
                {
                    if (entry.Entity == entity && entry.StatusEffect == statEffect)
                    {
                        RemoveEntry(entry);
                        return;
                    }
                }
                Utils.LogException("Can't find active effect {0} / {1}", statEffect.Key, entity.DebugName);
            }            
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (!initialized)
            {
                // The flag is set before the replay loop, so the queued AddStatusEffect calls take
                // the normal path and do not queue themselves again.
                initialized = true;
                foreach(var entryState in state.entries)
                {
                    var newEntry = new TemporaryModifierEntry(entryState, map);
                    // Restored entries are added unsorted and with no prefab effect; a single sort
                    // after the loop orders them.
                    AddEntry(newEntry, false, false);
                }
                SortEntries();
                foreach (var pendingAdd in toAddOnInit)
                {
                    AddStatusEffect(pendingAdd.entity,pendingAdd.endTime,pendingAdd.statEffect);
                }
                toAddOnInit.Clear();
            }

            // Delivers the modifier-component additions and removals that were buffered since the
            // last call.
            mapEntAddHandler.CallHandlers();

            var time = SystemsManager.Instance.TimeManager.GameTime;
            // Because the list is sorted, expiry stops at the first live entry. For example, with
            // end times 5, 8 and 12 at time 9, the entries ending at 5 and 8 are removed. An
            // infinite end time never expires.
            while (entries.Count > 0 && entries[0].EndTime <= time)
            {
                RemoveEntry(entries[0]);
            }

            foreach(var entry in DisplayedMechEffects)
            {
                entry.Refresh();
            }
        }

        /// <summary>
        /// An entity with no effects has no key here, because RemoveEntry drops empty sets, so
        /// callers get GetOrDefault's result for a missing key.
        /// </summary>
        public IEnumerable<StatusEffectType> GetActiveEffectsForEntity(MapEntity entity)
        {
            return effectsPerEntity.GetOrDefault(entity);
        }

        protected void CityMapSet(MapInstance cityMap)
        {
            if (map != null)
            {
                // After logging, this still goes on to replace the map and subscribe to the new
                // one.
                Utils.LogException("Setting city map twice, StatusEffectsSystem does not support this. Need to reset this system.");
            }

            map = cityMap;
            map.ObjectsManager.onEntityRemoved += EntityRemoved;
            map.UnitsManager.onEntityRemoved += EntityRemoved;

            // Component changes on objects and units are buffered and only reach
            // StatComponentAdded and StatComponentRemoved when Simulate calls CallHandlers.
            mapEntAddHandler = new DelayedAddRegister<MapEntityComponentModifiers>(StatComponentAdded, StatComponentRemoved);
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentModifiers>(mapEntAddHandler.ObjectAdded, mapEntAddHandler.ObjectRemoved);
            map.UnitsManager.RegisterComponentHandler<MapEntityComponentModifiers>(mapEntAddHandler.ObjectAdded, mapEntAddHandler.ObjectRemoved);
        }

        protected void AddEntry(TemporaryModifierEntry entry, bool sort, bool showEffect)
        {
            entries.Add(entry);
            activeEffects.GetOrAddNew(entry.StatusEffect).Add(entry.Entity);
            effectsPerEntity.GetOrAddNew(entry.Entity).Add(entry.StatusEffect);
            modifiersManager.SetModifiers(entry.Entity, entry.StatusEffect.Modifiers, true, true);
           
            // create effect
            var effectPrefabId = entry.StatusEffect.EffectPrefab;
            if (showEffect && !string.IsNullOrEmpty(effectPrefabId))
            {
                // Any prefab already tied to this entry is destroyed before the new one replaces
                // it in the dictionary, so the old GameObject is not left behind.
                if (entryEffects.ContainsKey(entry))
                {
                    Utils.LogException("Trying to create an effect prefab when one exists for stateffect {0} entity {1}", 
                        entry.StatusEffect.Key, entry.Entity.DebugName);
                    GameObject.Destroy(entryEffects[entry]);
                }
                var prefab = ResourceLoader<GameObject>.GetResource("Prefabs/Effects", effectPrefabId);
                var effect = Utils.InstantiateChild(prefab, GameUtils.GetMapEntityScript(entry.Entity).MonoBehaviour.transform);
                entryEffects[entry] = effect;
            }

            if (sort)
                SortEntries();

            // mechanics hud
            if (entry.Entity == PlayerCharacter.Instance?.PlayerUnit)
            {
                if (!entry.StatusEffect.Hidden)
                    DisplayedMechEffects.Add(entry);
                string sound = entry.StatusEffect.OngoingSound;
                // The looping sound starts only if the end time is still ahead of the game time;
                // an infinite end time passes this check.
                if (!string.IsNullOrEmpty(sound) && entry.EndTime - SystemsManager.Instance.TimeManager.GameTime > 0)
                    AudioManager.Instance.PlayClipLoop(sound);
            }
        }

        protected void RemoveEntry(TemporaryModifierEntry entry)
        {
            entries.Remove(entry);

            // GetState returns the very record held in the set, and State does not override
            // equality, so this removes it by reference.
            state.entries.Remove(entry.GetState());
            var active = activeEffects.GetOrDefault(entry.StatusEffect);
            if (active != null)
            {
                active.Remove(entry.Entity);
                if (active.Count == 0)
                {
                    activeEffects.Remove(entry.StatusEffect);
                }
            }
            var active2 = effectsPerEntity.GetOrDefault(entry.Entity);
            if (active2 != null)
            {
                active2.Remove(entry.StatusEffect);
                if (active2.Count == 0)
                {
                    effectsPerEntity.Remove(entry.Entity);
                }
            }

            var modifiersEnt = entry.Entity;
            // For a unit of type "player-character", the modifiers are removed from
            // PlayerCharacter.Instance.PlayerUnit instead of the entry's entity, and the effect's
            // ongoing sound is stopped.
            if (modifiersEnt is Unit unit && unit.Type.Key == "player-character")
            {
                modifiersEnt = PlayerCharacter.Instance.PlayerUnit;
                string sound = entry.StatusEffect.OngoingSound;
                if (!string.IsNullOrEmpty(sound))
                    AudioManager.Instance.StopAudioSource(sound);
            }
            modifiersManager.RemoveModifiers(modifiersEnt, entry.StatusEffect.Modifiers, true, true);

            // destroy effect
            if (entryEffects.ContainsKey(entry))
            {
                GameObject.Destroy(entryEffects[entry]);
                entryEffects.Remove(entry);
            }

            
            // mechanics hud
            if (entry.Entity == PlayerCharacter.Instance?.PlayerUnit)
            {
                DisplayedMechEffects.Remove(entry);
            }
           
        }

        protected void SortEntries()
        {
            // Positive infinity sorts last, so permanent effects sit at the tail.
            entries.Sort((x, y) => x.EndTime.CompareTo(y.EndTime));
        }

        protected void EntityRemoved(MapEntity entity)
        {
            // The loop walks backwards because RemoveEntry shrinks the list during the loop.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                if (entries[i].Entity == entity)
                {
                    RemoveEntry(entries[i]);
                }
            }
        }

        #region Modifier-Components
        
        protected void StatComponentAdded(MapEntityComponentModifiers comp)
        {
            // The component's own modifiers are applied directly. Its status effects get an
            // infinite end time, so they end only through component removal or entity removal.
            modifiersManager.SetModifiers(comp.MapEntity, comp.Modifiers, true, true);

            // add statuseffects
            if (comp.StatusEffects != null)
            {
                foreach (var stat in comp.StatusEffects)
                {
                    AddStatusEffect(comp.MapEntity, float.PositiveInfinity, stat);
                }
            }
        }

        protected void StatComponentRemoved(MapEntityComponentModifiers comp)
        {
            modifiersManager.RemoveModifiers(comp.MapEntity, comp.Modifiers, true, true);

            // remove statuseffects
            if (comp.StatusEffects != null)
            {
                foreach (var stat in comp.StatusEffects)
                {
                    RemoveStatusEffect(comp.MapEntity, stat);
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Holds the arguments of one deferred AddStatusEffect call.
        /// </summary>
        private class StatAddClass
        {
            public MapEntity entity;
            public float endTime;
            public StatusEffectType statEffect;
        }
    }
}
