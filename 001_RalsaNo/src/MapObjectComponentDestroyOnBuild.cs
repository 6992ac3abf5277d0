/*
 * Marks a map object type and holds no settings of its own. The constructor checks that the
 * entity's type is a MapObjectType and only logs an exception, without aborting, when it is not.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectComponentDestroyOnBuild : TypeComponent
    {
        protected MapObjectType MapObjectType => (MapObjectType)TypeEntity.Type;

        public MapObjectComponentDestroyOnBuild(
            GameComponentState state,
            TypeEntity entity, 
            ConfigEntity componentConfig)
            : base(state, entity, componentConfig)
        {
            if (!(entity.Type is MapObjectType))
            {
                Debug.LogException(new LoggedException("MapObjectComponentDestroyOnBuild did not receive a MapObjectType but " + entity.Type.GetType().Name));
            }
        }
    }
}
