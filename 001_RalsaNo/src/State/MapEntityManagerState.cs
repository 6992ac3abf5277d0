/*
 * Holds entity states keyed by id. The dictionary is not serialized; instead, during serialization
 * it is flattened into parallel id and entity arrays, which are turned back into a dictionary
 * after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Infrastructure;

namespace RalsaNo.State
{
    [Serializable]
    public class MapEntityManagerState
    {
        [NonSerialized]
        public Dictionary<uint, GameEntityState> objectStates;

        GameEntityState[] _entities;
        uint[] _ids;

        public MapEntityManagerState()
        {
            objectStates = new Dictionary<uint, GameEntityState>();            
        }

        /// <summary>
        /// Only states with ShouldSave set are written; a null dictionary leaves the arrays as they
        /// are.
        /// </summary>
        [OnSerializing]
        void OnSerializingMethod(StreamingContext ctx)
        {
            objectStates?
                .Where(x => x.Value.ShouldSave)
                .ToDictionary(x => x.Key, x => x.Value)
                .ToArrays(out _ids, out _entities);
        }

        [OnSerialized]
        void ClearSerializationData(StreamingContext ctx)
        {
            // Drops the arrays once written so they hold no references between saves.
            _entities = null;
            _ids = null;
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // Rebuilds the dictionary from the two arrays, then clears them.
            objectStates = _ids.ArraysToDict(_entities);
            ClearSerializationData(context);
        }
    }
}
