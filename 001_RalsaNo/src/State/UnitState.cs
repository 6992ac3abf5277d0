/*
 * Saved unit state; it adds nothing to TypedMapEntityState and only forwards the constructor
 * arguments.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo.State
{
    [Serializable]
    public class UnitState : TypedMapEntityState
    {
        public UnitState(uint id, int typeId, WorldPosition centerPosition, List<GameComponentState> components)
            : base(id, typeId, centerPosition, components)
        {
        }
    }
}
