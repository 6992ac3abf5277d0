/*
 * Lets one owner disable and re-enable map objects. It creates at most one disabling component per
 * object and remembers it, so RemoveDisabled can detach that exact component later. AddDisabled on
 * an object it already holds and RemoveDisabled on one it does not hold do nothing.
 */
using Infrastructure;
using System.Collections.Generic;

namespace RalsaNo
{
    public class DisablingComponentHolder
    {
        /// <summary>
        /// Holds only components created here; other disabling components on the same object are
        /// not touched.
        /// </summary>
        protected Dictionary<MapObject, MapObjectComponentDisabled> disabledComponents = new Dictionary<MapObject, MapObjectComponentDisabled>();

        public void AddDisabled(MapObject obj)
        {
            if (!disabledComponents.ContainsKey(obj))
            {
                MapObjectComponentDisabled component = new MapObjectComponentDisabled(obj);
                disabledComponents[obj] = component;
                obj.AddStatelessComponent(component);
            }
        }

        public void RemoveDisabled(MapObject obj)
        {
            if (disabledComponents.ContainsKey(obj))
            {
                MapObjectComponentDisabled component = disabledComponents[obj];
                obj.RemoveComponent(component);
                disabledComponents.Remove(obj);
            }
        }

        public MapObjectComponentDisabled GetDisablingComponent(MapObject obj)
        {
            return disabledComponents.GetOrDefault(obj);
        }

        public bool ContainsKey(MapObject obj)
        {
            return disabledComponents.ContainsKey(obj);
        }
    }
}
