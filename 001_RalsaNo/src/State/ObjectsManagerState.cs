/*
 * Entity store for map objects; all behaviour comes from MapEntityManagerState.
 */
using System;

namespace RalsaNo.State
{
    [Serializable]
    public class ObjectsManagerState : MapEntityManagerState
    {        
    }
}
