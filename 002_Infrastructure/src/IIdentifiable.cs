namespace Infrastructure
{
    /// <summary>
    /// Something with a unique string key (the config key of a type, a setting's name, ...).
    /// </summary>
    public interface IIdentifiable
    {
        string Key { get; }
    }
}
