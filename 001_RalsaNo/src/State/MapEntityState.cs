/*
 * Saved map entity state that adds a world position to the id and component list of
 * GameEntityState.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo.State
{
    [Serializable]
    public class MapEntityState : GameEntityState
    {
        public WorldPosition worldPosition;

        public MapEntityState(uint id, WorldPosition worldPosition, List<GameComponentState> components) : base(id, components)
        {
            this.worldPosition = worldPosition;
        }
    }
}
