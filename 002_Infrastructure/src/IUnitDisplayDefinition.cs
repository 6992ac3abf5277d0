using RalsaNo;

namespace Infrastructure
{
    /// <summary>
    /// Marks a display definition whose entities are units: MapEntityDisplayManager shows them
    /// through UnitScript and the unit display manager, with a position that follows the unit.
    /// </summary>
    public interface IUnitDisplayDefinition : IEntityDisplayDefinition
    {
    }
}
