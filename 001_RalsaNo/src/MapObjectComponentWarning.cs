/*
 * Attaches warning data to a map object; it is created with no saved component state.
 */
namespace RalsaNo
{
    public class MapObjectComponentWarning : MapObjectComponent 
    {
        public MapObjectWarningData WarningData { get; protected set; }

        public MapObjectComponentWarning(MapObject obj, MapObjectWarningData warningData) : base(null, obj)
        {
            WarningData = warningData;
        }
    }
}
