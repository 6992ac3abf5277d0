namespace Infrastructure
{
    /// <summary>
    /// Named by the `using Random = Infrastructure.Random;` aliases of a few game files, which
    /// take no member from it. The game's own randomness is in RandomGenerator.
    /// </summary>
    public static class Random
    {
    }
}
