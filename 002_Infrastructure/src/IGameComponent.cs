namespace Infrastructure
{
    /// <summary>
    /// Lets code holding a component through one of its interfaces get the component itself, for
    /// example to remove it from its entity.
    /// </summary>
    public interface IGameComponent
    {
        GameComponent ThisComponent { get; }
    }
}
