/*
 * Tracks which map objects are disabled, where one object may carry several disabling components
 * at once. The registered handler feeds component additions and removals into a per-object set.
 * The events fire only on transitions: onObjectDisabled when the first component arrives and
 * onObjectEnabled when the last one leaves.
 */
using Infrastructure;
using System.Collections.Generic;
using RalsaNo.State;
using System;

namespace RalsaNo
{
    public class DisabledObjectsSystem
    {
        public event Action<MapObject> onObjectDisabled;
        public event Action<MapObject> onObjectEnabled;

        /// <summary>
        /// An object has an entry only while it holds at least one disabling component, because
        /// empty sets are removed, so the presence of a key alone means the object is disabled.
        /// </summary>
        protected Dictionary<MapObject, HashSet<MapObjectComponentDisabled>> activeDisablingComponents;

        public DisabledObjectsSystem(MapInstance map)
        {
            activeDisablingComponents = new Dictionary<MapObject, HashSet<MapObjectComponentDisabled>>();
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentDisabled>(DisabledAdded, DisabledRemoved);
        }

        public void DisabledAdded(MapObjectComponentDisabled component)
        {
            // Key present means the object is already disabled.
            bool wasDisabled = activeDisablingComponents.ContainsKey(component.MapObject);
            activeDisablingComponents.GetOrAddNew(component.MapObject).Add(component);
            if (!wasDisabled)
            {
                onObjectDisabled?.Invoke(component.MapObject);
            }
        }

        public void DisabledRemoved(MapObjectComponentDisabled component)
        {
            HashSet<MapObjectComponentDisabled> activeComponents = activeDisablingComponents.GetOrDefault(component.MapObject);
            // A removal for an object with no entry does nothing and raises no event.
            if (activeComponents == null)
            {
                return;
            }

            activeComponents.Remove(component);
            if (activeComponents.Count == 0)
            {
                activeDisablingComponents.Remove(component.MapObject);
                onObjectEnabled?.Invoke(component.MapObject);
            }
        }

        public bool IsObjectEnabled(MapObject obj)
        {
            return !activeDisablingComponents.ContainsKey(obj);
        }

        public IEnumerable<MapObjectComponentDisabled> GetDisablingComponents(MapObject obj)
        {
            return activeDisablingComponents.GetOrDefault(obj);
        }
    }
}
