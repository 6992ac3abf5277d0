/*
 * Base for loot generators; Create builds the subclass named in the config's class property by
 * reflection, passing the config as the sole constructor argument.
 */
using Infrastructure;

namespace RalsaNo
{
    public abstract class LootSetBase
    {
        public abstract Inventory GenerateLoot(ILootSetGenParams genParams);

        public static LootSetBase Create(ConfigEntity config)
        {
            string className = config.GetValue<string>(InfraConfigConstants.PropertyClass);
            object[] args = new object[] { config };

            return Utils.InstantiateByClass<LootSetBase>(className, typeof(LootSetBase), args, null, null);
        }
    }
}
