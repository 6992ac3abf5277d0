/*
 * Saved map object state, adding a rotation and the flag that decides whether
 * MapEntityManagerState writes this object.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo.State
{
    [Serializable]
    public class MapObjectState : TypedMapEntityState
    {
        public int rotation;
        public override bool ShouldSave
        {
            get { return shouldSave; }
        }
        protected bool shouldSave = true;

        public MapObjectState(uint id, int typeId, WorldPosition centerPosition, int rotation, List<GameComponentState> components, bool shouldSave)
            : base(id, typeId, centerPosition, components)
        {
            this.shouldSave = shouldSave;

            // Negative rotations are raised in steps of 4 until not negative: -5 becomes -1, then
            // 3. Values of 4 or more are kept as given.
            while (rotation < 0)
            {
                rotation += 4;
            }
            this.rotation = rotation;
        }
    }
}
