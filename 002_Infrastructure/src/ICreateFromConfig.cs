namespace Infrastructure
{
    /// <summary>
    /// Marks a class that the config conversion (ConfigEntity.GetValue&lt;T&gt;) builds from an
    /// entity value. The class must have a public constructor taking one ConfigEntity.
    /// </summary>
    public interface ICreateFromConfig
    {
    }
}
