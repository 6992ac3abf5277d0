/*
 * Tracks whether a map object has power. It starts as connected and changes only through
 * SetConnectedToPower.
 */
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentNeedsPower : MapObjectComponent
    {
        private bool connectedToPower;
        public bool IsConnectedToPower => connectedToPower;

        public MapObjectComponentNeedsPower(MapObjectComponentNeedsPowerState state, MapObject obj) : base(state, obj)
        {
            connectedToPower = true;
        }
        
        public void SetConnectedToPower(bool connected)
        {
            connectedToPower = connected;
        }
    }
}
