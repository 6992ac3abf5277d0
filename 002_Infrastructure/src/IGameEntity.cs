namespace Infrastructure
{
    /// <summary>
    /// Marks a live entity: GameEntity, and the game's IMapEntity builds on it.
    /// </summary>
    public interface IGameEntity
    {
    }
}
