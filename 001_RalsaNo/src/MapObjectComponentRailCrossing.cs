/*
 * Acts as a rail-crossing graph node for a map object. After caching, it takes the object's center
 * grid cell as its node position and derives the neighbor cells entered from and exited to along
 * one axis. That axis is the object's rotation turned by a configured direction offset, so the two
 * cells lie on opposite sides of the center.
 */
using System;
using Infrastructure;
using Random = Infrastructure.Random;
using static Constants;
using static SystemUtils;

namespace RalsaNo
{
    public class MapObjectComponentRailCrossing : MapObjectComponentGraphNodeBase
    {
        public class ComponentConfigData : ComponentConfigDataBase
        {
            public int directionDelta;

            public ComponentConfigData(ConfigEntity config)
            {
                directionDelta = config.GetValue<int>("direction");
            }
        }

        protected ComponentConfigData config;

        private GridPosition gridPosition;
        public override GridPosition NodePosition => gridPosition;
        
        public GridPosition EnterFromPosition { get; private set; }
        public GridPosition ExitToPosition { get; private set; }

        RalsaNo.State.MapObjectComponentRailCrossingState State => (RalsaNo.State.MapObjectComponentRailCrossingState)state;

        public MapObjectComponentRailCrossing(RalsaNo.State.MapObjectComponentRailCrossingState state, MapObject obj) : base(state, obj)
        {
            config = new ComponentConfigData(ComponentConfig);
        }
        
        public override void InitAfterCaching()
        {
            base.InitAfterCaching();

            gridPosition = MapObject.CenterPosition.ToGridPosition();

            // Adding 4 before % 4 keeps the index non-negative for a negative offset; for example,
            // rotation 0 and delta -1 give (0 - 1 + 4) % 4 = 3 rather than -1.
            GridPosition dirVec = MapUtils.RotationToDirection((MapObject.Rotation + config.directionDelta + 4) % 4);
            ExitToPosition = gridPosition + dirVec;
            EnterFromPosition = gridPosition - dirVec;
        }
    }
}
