namespace Infrastructure
{
    /// <summary>
    /// Marks a class that the config conversion builds from a text value, e.g. a dictionary key.
    /// The class must have a public constructor taking one string.
    /// </summary>
    public interface ICreateFromString
    {
    }
}
