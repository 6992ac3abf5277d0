namespace Infrastructure
{
    /// <summary>
    /// What the infrastructure needs from the game's config singleton, which it reaches through
    /// GameSpecificConnector.
    /// </summary>
    public interface IGameConfig
    {
        ConfigManager ConfigManager { get; }
        TextsManager TextsManager { get; }
    }
}
