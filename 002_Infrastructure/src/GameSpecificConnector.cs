using System;

namespace Infrastructure
{
    /// <summary>
    /// Lets infrastructure code reach the game's config without knowing the game's classes. The
    /// game publishes its config singleton in _gameConfig and clears it on reset; when it is
    /// missing, onConfigRequired asks the game to create it.
    /// </summary>
    public static class GameSpecificConnector
    {
        public static IGameConfig _gameConfig;

        /// <summary>
        /// Raised when infrastructure needs the config and _gameConfig is null. A handler is
        /// expected to create the config, which sets _gameConfig.
        /// </summary>
        public static event Action onConfigRequired;

        /// <summary>
        /// The game config, created through onConfigRequired first if needed.
        /// </summary>
        public static IGameConfig GameConfig
        {
            get
            {
                if (_gameConfig == null)
                {
                    onConfigRequired?.Invoke();
                }
                return _gameConfig;
            }
        }
    }
}
