/*
 * Exposes the map-object info state stored in this component's ConstructionInfoComponentState,
 * reading the base class's state field cast to that type on each access.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class ConstructionInfoComponent : GameComponent, IConstructionInfo, IGameComponent
    {
        private ConstructionInfoComponentState State => (ConstructionInfoComponentState)this.state;

        public ConstructionInfoComponent(ConstructionInfoComponentState state, GameEntity obj) : base(state, obj)
        {
        }

        public MapObjectComponentState GetInfoState()
        {
            return this.State.infoComponentState;
        }
    }
}
