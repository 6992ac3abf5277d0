/*
 * Keeps a singleton registry of CachedModifiableValue objects indexed by entity and then stat, so
 * that each modifier change recomputes only the values it affects. Callers create values through
 * the static AddCachedValue or ReplaceCachedValue, which go through Instance and so need the
 * constructor to have run first. The manager's onModifierChanged event drives recomputation. Once
 * a city map is set, removing an entity from its objects or units manager drops that entity's
 * whole branch.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
    public class CahcedModifiableValuesManager {
        public static CahcedModifiableValuesManager Instance { get; protected set; }

        StatModifiersManager manager;
        MapInstance map;

        Dictionary<MapEntity, Dictionary<StatModifierType, HashSet<CachedModifiableValue>>> cachedValues =
            new Dictionary<MapEntity, Dictionary<StatModifierType, HashSet<CachedModifiableValue>>>();

        public CahcedModifiableValuesManager(StatModifiersManager manager) {
            CahcedModifiableValuesManager.Instance = this;

            this.manager = manager;

            PubsubManager.Instance.cityMapSet += OnCityMapSet;
            manager.onModifierChanged += RecalculateModifier;
            this.CalculateAll();
        }

        public static CachedModifiableValue ReplaceCachedValue(CachedModifiableValue old, float baseValue, MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers) {
            // The old value is looked up under its own entity and stat, not the new ones, so a
            // replacement can move a value to another entity or stat; values here compare by
            // reference.
            if (old != null && Instance.cachedValues.TryGetValue(old.entity, out var byStat) && byStat.TryGetValue(old.stat, out var values)) {
                values.Remove(old);
            }

            return AddCachedValue(baseValue, entity, stat, specifiers);
        }

        public static CachedModifiableValue AddCachedValue(float baseValue, MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers) {
            if (entity == null) {
                Utils.LogException("Null entity not supported for cached modifiable values. Need to implement if want to use it.");
            }

            // The new value is not computed here; its ModifiedValue equals the base until a
            // modifier change for this entity and stat triggers RecalculateModifier.
            var list = Instance.cachedValues.GetOrAddNew(entity).GetOrAddNew(stat);

            var cached = new CachedModifiableValue(baseValue, entity, stat, specifiers);

            list.Add(cached);

            return cached;
        }

        void OnCityMapSet(MapInstance citMap) {
            this.map = citMap;
            this.map.ObjectsManager.onEntityRemoved += EntityRemoved;
            this.map.UnitsManager.onEntityRemoved += EntityRemoved;
        }

        void CalculateAll() {
            foreach (var byEntity in cachedValues) {
                foreach (var byStat in byEntity.Value) {
                    foreach (var cached in byStat.Value) {
                        cached.CalculateModifiedValue(this.manager);
                    }
                }
            }
        }

        void RecalculateModifier(StatModifierType stat, MapEntity entity) {
            // Changes reported with a null entity recompute nothing.
            if (entity == null) {
                return;
            }
            if (cachedValues.TryGetValue(entity, out var byStat) && byStat.TryGetValue(stat, out var values)) {
                foreach (var cached in values) {
                    cached.CalculateModifiedValue(this.manager);
                }
            }
        }

        void EntityRemoved(MapEntity entity) {
            if (entity == null) {
                return;
            }
            cachedValues.Remove(entity);
        }
    }
}
