namespace Infrastructure
{
    /// <summary>
    /// Marks a component that only carries data into a new entity: it is removed once the entity
    /// has finished its InitAfterCaching, so it is not saved with the entity.
    /// </summary>
    public interface IRemoveAfterInit
    {
    }
}
