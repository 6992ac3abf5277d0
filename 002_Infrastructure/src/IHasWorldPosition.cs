namespace Infrastructure
{
    /// <summary>
    /// Something at a point of the map.
    /// </summary>
    public interface IHasWorldPosition
    {
        WorldPosition WorldPosition { get; }
    }
}
