namespace Infrastructure
{
    /// <summary>
    /// Marks saved component state: GameComponentState, and the game's IMapEntityComponentState
    /// builds on it.
    /// </summary>
    public interface IGameComponentState
    {
    }
}
