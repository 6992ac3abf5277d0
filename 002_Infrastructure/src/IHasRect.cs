namespace Infrastructure
{
    /// <summary>
    /// Something that covers a rectangle of tiles, from BotLeft to TopRight inclusive.
    /// </summary>
    public interface IHasRect
    {
        GridPosition BotLeft { get; }
        GridPosition TopRight { get; }
    }
}
