namespace Infrastructure
{
    /// <summary>
    /// What was known when the player activated an ability; kept while the ability charges so the
    /// action happens where it was aimed.
    /// </summary>
    public class PlayerActionInfo
    {
        public WorldPosition mousePositionWhenActivated;
    }
}
