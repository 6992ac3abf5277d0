/*
 * Abstract base for map components that act as conveyor move nodes, where each subclass supplies
 * its own grid position.
 */
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    using Infrastructure;

    public abstract class MapObjectComponentGraphNodeBase : MapObjectComponent, IConveyorMoveNode
    {
        public abstract GridPosition NodePosition { get; }

        public MapObjectComponentGraphNodeBase(MapObjectComponentState state, MapObject obj) : base(state, obj)
        {
        }

        /// <summary>
        /// Adds the node position after the base text, with " : " between them.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " : " + NodePosition;
        }
    }
}
