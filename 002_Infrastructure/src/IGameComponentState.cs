namespace Infrastructure
{
    /// <summary>
    /// Saved component state that can rebuild its live component.
    /// </summary>
    public interface IGameComponentState
    {
        GameComponent CreateComponent(GameEntity obj);
    }
}
