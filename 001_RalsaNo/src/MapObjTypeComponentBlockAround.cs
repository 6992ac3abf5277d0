/*
 * Reads the blocking settings of a map object type from its component config: a set of block tags,
 * a distance, whether diagonals count, and a gate flag. All values are read once in the
 * constructor and exposed read-only.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjTypeComponentBlockAround : TypeComponent
    {
        public HashSet<string> BlockTags { get; protected set; }
        public int Distance { get; protected set; }
        public bool AllowDiagonal { get; protected set; }
        public bool IsGate { get; protected set; }

        protected MapObjectType MapObjectType => (MapObjectType)TypeEntity.Type;

        public MapObjTypeComponentBlockAround( 
            GameComponentState state,
            TypeEntity entity, 
            ConfigEntity componentConfig)
            : base(state, entity, componentConfig)
        {
            // A wrong entity type is only logged. Construction still continues, and the config
            // values below are still read.
            if (!(entity.Type is MapObjectType))
            {
                Debug.LogException(new LoggedException("MapObjTypeComponentBlockAround did not receive a MapObjectType but " + entity.Type.GetType().Name));
            }
            BlockTags = ConfigUtils.ParseSetType<string>(componentConfig, "block-tags");
            Distance = componentConfig.GetValueOrDefault("distance", 0);
            AllowDiagonal = componentConfig.GetValueOrDefault("allow-diagonal", true);
            IsGate = componentConfig.GetValueOrDefault("is-gate", false);
        }
    }
}
