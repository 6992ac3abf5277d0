/*
 * Reads an item type's base limit and overflow perish time from its component config, each
 * defaulting to 0 when absent.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
public class ItemComponentGlobalLimit : TypeComponent
{
    public int BaseLimit { get; private set; }
    public float PerishTime { get; private set; }

    public ItemComponentGlobalLimit(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig)
        : base(state, entity, componentConfig)
    {
        // A non-item entity only logs an exception; construction goes on and both values are still
        // read.
        if (entity.Type is not ItemType)
        {
            Debug.LogException(new LoggedException($"ItemComponentGlobalLimit did not receive an ItemType type but {entity.Type.GetType().Name}"));
        }
        
        BaseLimit = componentConfig.GetValueOrDefault(ConfigConstants.PropertyBaseLimit, 0);
        PerishTime = componentConfig.GetValueOrDefault(ConfigConstants.PropertyOverflowPerishTime, 0f);
    }
}
}
