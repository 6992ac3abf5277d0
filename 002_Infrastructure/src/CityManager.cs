using System;
using RalsaNo;

namespace Infrastructure
{
    /// <summary>
    /// Groups the managers of the flying city on a map: its area, its purchasable quadrants, its
    /// lights and its takeoff, and advances them once per map tick.
    /// </summary>
    public class CityManager
    {
        [Serializable]
        public class State
        {
            /// <summary>
            /// Null until the map is first created; the quadrant grid is then laid out around the
            /// map centre from the "city.quads" config.
            /// </summary>
            public CityQuadManager.State quadManager;
            public TakeoffManager.State takeoffManager;

            public State()
            {
                takeoffManager = new TakeoffManager.State();
            }
        }

        protected State state;

        public CityAreaManager CityAreaManager { get; protected set; }
        public CityQuadManager CityQuadManager { get; protected set; }
        public CityLightsManager CityLightsManager { get; protected set; }
        public TakeoffManager TakeoffManager { get; protected set; }

        public CityManager(State state, MapInstance map)
        {
            this.state = state;

            if (state.quadManager == null)
            {
                var center = new GridPosition(map.Size.x / 2, map.Size.y / 2);
                state.quadManager = CityQuadManager.GenerateState(center,
                    GameConfig.Config.GetValue<GridPosition>("city.quads.size"),
                    GameConfig.Config.GetValue<GridPosition>("city.quads.half-count"));
            }

            // The area manager comes first: the others read city tiles through it.
            CityAreaManager = new CityAreaManager(map);
            CityQuadManager = new CityQuadManager(state.quadManager, map);
            CityLightsManager = new CityLightsManager(map, CityAreaManager);
            TakeoffManager = new TakeoffManager(state.takeoffManager, map);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            CityLightsManager.Simulate(deltaTime, unscaledTime);
            TakeoffManager.Simulate(deltaTime, unscaledTime);
        }
    }
}
