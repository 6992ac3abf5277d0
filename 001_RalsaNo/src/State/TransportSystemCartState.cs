/*
 * Saved state of a cart carrying an inventory along a queued path of grid positions, from a source
 * component to a target component.
 */
using Infrastructure;
using System;
using System.Collections.Generic;

namespace RalsaNo.State
{
    [Serializable]
    public class TransportSystemCartState : MapEntityState
    {
        public InventoryState contents;

        public WorldPosition moveStartWorldPosition;
        public GridPosition currentSourcePosition;
        /// <summary>
        /// Stored by reference; dequeued positions change the same queue the caller passed in.
        /// </summary>
        public Queue<GridPosition> path;
        public bool moving;
        public bool pending;

        public MapObjectComponentRefState sourceComponent;
        public MapObjectComponentRefState targetComponent;

        /// <summary>
        /// Passes null components to the base. The start position doubles as
        /// moveStartWorldPosition, and its grid cell becomes currentSourcePosition.
        /// </summary>
        public TransportSystemCartState(uint id, InventoryState contents, WorldPosition worldPosition, Queue<GridPosition> path, MapObjectComponentRefState sourceComponent, MapObjectComponentRefState targetComponent)
            : base(id, worldPosition, null)
        {
            this.contents = contents;
            this.moveStartWorldPosition = worldPosition;
            this.currentSourcePosition = worldPosition.ToGridPosition();
            this.path = path;
            this.sourceComponent = sourceComponent;
            this.targetComponent = targetComponent;

            // New carts start both moving and pending.
            moving = true;
            pending = true;
        }
    }
}
