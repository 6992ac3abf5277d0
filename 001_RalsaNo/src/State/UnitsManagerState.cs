/*
 * Entity store for units; all behaviour comes from MapEntityManagerState.
 */
using System;

namespace RalsaNo.State
{
    [Serializable]
    public class UnitsManagerState : MapEntityManagerState
    {        
    }
}
