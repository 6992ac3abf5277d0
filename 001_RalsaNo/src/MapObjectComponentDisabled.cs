/*
 * Map object component with no state; it passes null state to the base.
 */
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentDisabled : MapObjectComponent
    {
        public MapObjectComponentDisabled(MapObject obj) : base(null, obj)
        {
        }
    }
}
