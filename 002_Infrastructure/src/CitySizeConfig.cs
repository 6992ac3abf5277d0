using RalsaNo;

namespace Infrastructure
{
    /// <summary>
    /// One size step of the city, read from an entry under "city.sizes": the population at which
    /// it is reached ("min-population") and the modifiers it grants ("modifiers"). Its name is the
    /// text "citysizes.&lt;key&gt;.name".
    /// </summary>
    public class CitySizeConfig
    {
        public string Key { get; protected set; }
        public string Name { get; protected set; }
        public int MinPopulation { get; protected set; }
        /// <summary>
        /// Null when the size grants nothing.
        /// </summary>
        public ModifierSet Modifiers { get; protected set; }

        public CitySizeConfig(ConfigEntity config)
        {
            Key = config.Key;
            Name = TextUtils.GetName("citysizes." + Key);
            MinPopulation = config.GetValue<int>("min-population");
            Modifiers = ModifierSet.CreateFromParentConfig(config, "citysize-" + Key);
        }
    }
}
