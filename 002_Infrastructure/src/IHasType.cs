namespace Infrastructure
{
    /// <summary>
    /// An entity defined by a type from the config, such as a map object or unit.
    /// </summary>
    public interface IHasType
    {
        TypeBase TypeBase { get; }
    }
}
