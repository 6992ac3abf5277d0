namespace Infrastructure
{
    /// <summary>
    /// Marks a component that is a task given to its entity (such as an attack). AI looks for
    /// these to know whether the entity is busy, and removes them to cancel orders.
    /// </summary>
    public interface ITask
    {
    }
}
