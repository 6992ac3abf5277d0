namespace Infrastructure
{
    /// <summary>
    /// The component a ProductionElement produces for (a production building or an upkeep).
    /// </summary>
    public interface IProductionOwner
    {
    }
}
