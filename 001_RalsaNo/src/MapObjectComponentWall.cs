/*
 * Wall component for a map object; it only forwards its wall state and owner to the base.
 */
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
public class MapObjectComponentWall : MapObjectComponent
{
    public MapObjectComponentWall(MapObjectComponentWallState state, MapObject obj) : base(state, obj)
    {

    }
}
}
