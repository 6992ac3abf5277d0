/*
 * Attaches to a map object type and carries no settings of its own. Its constructor only checks
 * that the entity's type is a MapObjectType and logs an exception when it is not, without stopping
 * construction.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjTypeComponentHitSign : TypeComponent
    {
        protected MapObjectType MapObjectType => (MapObjectType)TypeEntity.Type;

        public MapObjTypeComponentHitSign(
            GameComponentState state,
            TypeEntity entity, 
            ConfigEntity componentConfig)
            : base(state, entity, componentConfig)
        {
            if (!(entity.Type is MapObjectType))
            {
                Debug.LogException(new LoggedException("MapObjTypeComponentHitSign did not receive a MapObjectType but " + entity.Type.GetType().Name));
            }
        }
    }
}
