/*
 * Tracks the warnings currently on each map object and raises an event when one is added or
 * removed. It registers with the map's object manager, so each warning component's arrival or
 * removal runs WarningAdded or WarningRemoved.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectWarningManager
    {
        public event Action<MapObject, MapObjectWarningData> onWarningRemoved;
        public event Action<MapObject, MapObjectWarningData> onWarningAdded;

        protected Dictionary<MapObject, MyContainer<MapObjectWarningData>> activeWarnings;
        
        public MapObjectWarningManager(MapInstance map)
        {
            activeWarnings = new Dictionary<MapObject, MyContainer<MapObjectWarningData>>();

            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentWarning>(WarningAdded, WarningRemoved);
        }

        public void WarningAdded(MapObjectComponentWarning component)
        {
            // Creates the object's container on its first warning.
            activeWarnings.GetOrAddNew(component.MapObject).Add(component.WarningData);
            onWarningAdded?.Invoke(component.MapObject, component.WarningData);
        }

        public void WarningRemoved(MapObjectComponentWarning component)
        {
            // An object with no container is tolerated, and the removal event fires anyway.
            activeWarnings.GetOrDefault(component.MapObject)?.Remove(component.WarningData);
            onWarningRemoved?.Invoke(component.MapObject, component.WarningData);
        }

        public IContainer<MapObjectWarningData> GetObjectWarnings(MapObject obj)
        {
            // The result may be null for an object that never had a warning, so callers must check
            // it.
            return activeWarnings.GetOrDefault(obj);
        }
    }
}
