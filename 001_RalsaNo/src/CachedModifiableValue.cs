/*
 * Holds one stat value for one map entity, keeping the unmodified base and the result of running
 * it through StatModifiersManager.ApplyModifiers with the stored stat and specifiers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo {
    public class CachedModifiableValue {
        public float ModifiedValue { get; protected set; }
        public StatModifierType stat;
        public MapEntity entity;

        float baseValue;
        IEnumerable<string> specifiers;

        public CachedModifiableValue(float baseValue, MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers) {
            this.baseValue = baseValue;
            this.entity = entity;
            this.stat = stat;
            this.specifiers = specifiers;

            // Until CalculateModifiedValue runs, the modified value equals the base.
            this.ModifiedValue = baseValue;
        }

        public void CalculateModifiedValue(StatModifiersManager manager) {
            this.ModifiedValue = manager.ApplyModifiers(this.baseValue, entity, this.stat, this.specifiers);
        }
    }
}
