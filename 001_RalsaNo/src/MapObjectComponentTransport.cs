/*
 * Keeps a saved list of grid destinations for a transport map object and raises
 * onDestinationsChanged whenever the list actually changes. The node position is the object's
 * center, converted to a grid cell once at construction. A null list in state marks a fresh
 * object. After components are cached, that list is seeded from the construction direction's next
 * grid, so the direction component must already be cached by then.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo
{
    public class MapObjectComponentTransport : MapObjectComponentGraphNodeBase
    {
        private State.MapObjectComponentTransportState State => (State.MapObjectComponentTransportState)state;
        private GridPosition gridPosition;
        public override GridPosition NodePosition => gridPosition;

        public event System.Action<MapObjectComponentTransport> onDestinationsChanged;

        public MapObjectComponentTransport(State.MapObjectComponentTransportState state, MapObject obj) : base(state, obj)
        {
            gridPosition = obj.CenterPosition.ToGridPosition();
        }

        public override void InitAfterCaching()
        {
            base.InitAfterCaching();
            if (State.destinations == null)
            {
                State.destinations = GetDestinationsFromBuildInfo();
                DispatchDestinationsChanged();
            }
        }

        /// <summary>
        /// Returns the stored list itself, so callers see later additions and removals.
        /// </summary>
        public IEnumerable<GridPosition> GetDestinations()
        {
            return State.destinations;
        }

        /// <summary>
        /// A destination already in the list is ignored and raises no event.
        /// </summary>
        public void SetDestination(GridPosition dest)
        {
            if (!State.destinations.Contains(dest))
            {
                State.destinations.Add(dest);
                DispatchDestinationsChanged();
            }
        }

        public void RemoveDestination(GridPosition dest)
        {
            if (State.destinations.Contains(dest))
            {
                State.destinations.Remove(dest);
                DispatchDestinationsChanged();
            }
        }

        /// <summary>
        /// Yields an empty list when there is no construction-direction component or it has no next
        /// grid; otherwise a one-element list.
        /// </summary>
        protected List<GridPosition> GetDestinationsFromBuildInfo()
        {
            var dir = MapObject.GetComponentsOfType<MapObjectComponentConstructionDirection>().FirstOrDefault();
            if (dir == null)
            {
                return new List<GridPosition>();
            }
            var nextGrid = dir.NextGrid;
            if (nextGrid == null)
            {
                return new List<GridPosition>();
            }
            return new List<GridPosition>() { nextGrid };
        }

        protected void DispatchDestinationsChanged()
        {
            onDestinationsChanged?.Invoke(this);
        }
    }
}
