namespace Infrastructure
{
    /// <summary>
    /// Something that stands on a grid tile.
    /// </summary>
    public interface IHasGridPosition
    {
        GridPosition GridPosition { get; }
    }
}
