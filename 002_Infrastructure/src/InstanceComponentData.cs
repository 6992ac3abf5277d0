using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// What a type hands to a new instance component state: where the component's config lives,
    /// the component's key within the type, and any sub-component states. Empty for components
    /// added at runtime without config.
    /// </summary>
    public class InstanceComponentData
    {
        public string configPath;
        public string key;
        public List<GameComponentState> subComponents;
    }
}
