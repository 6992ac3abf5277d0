using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    /// <summary>
    /// Carries items from a harvester to an importer; the unit is removed once it has unloaded
    /// (HarvesterTransportSystem). The load lives in the component state, so it is saved.
    /// </summary>
    public class UnitComponentTransporter : UnitComponent, ITotalInventory
    {
        protected Inventory storageInventory;

        public IReadOnlyInventory TotalInventory => storageInventory;

        protected new UnitComponentTransporterState State => (UnitComponentTransporterState)state;

        public UnitComponentTransporter(UnitComponentTransporterState state, Unit unit) : base(state, unit)
        {
            storageInventory = new Inventory(State.storageInventory);
        }
    }
}
