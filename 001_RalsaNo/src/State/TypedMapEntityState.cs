/*
 * Map entity state with an integer type id, the shared base of MapObjectState and UnitState.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo.State
{
    [Serializable]
    public class TypedMapEntityState : MapEntityState
    {
        public int typeId;

        public TypedMapEntityState(uint id, int typeId, WorldPosition centerPosition, List<GameComponentState> components)
            : base(id, centerPosition, components)
        {
            this.typeId = typeId;
        }
    }
}
