namespace Infrastructure
{
    /// <summary>
    /// Something with an extent, so distances to it are measured to its nearest point.
    /// </summary>
    public interface IHasDistanceCalc
    {
        /// <summary>
        /// The point of this object nearest to pos.
        /// </summary>
        WorldPosition GetClosestWorldPoint(WorldPosition pos);
    }
}
