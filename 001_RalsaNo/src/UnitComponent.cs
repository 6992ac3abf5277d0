using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    /// <summary>
    /// Base of the components of units (AI, move tasks, transport...).
    /// </summary>
    public class UnitComponent : TypedMapEntityComponent, IUnitComponent
    {
        public UnitComponent ThisUnit => this;
        public Unit Unit => (Unit)entity;

        public UnitComponent(UnitComponentState state, Unit unit) : base(state, unit)
        {
        }
    }
}
