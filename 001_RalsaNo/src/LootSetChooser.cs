/*
 * Loot set that picks several child loot sets by weight and merges the inventories they generate.
 * Children are built recursively through LootSetBase.Create, so choosers can nest. The number of
 * picks comes from a weighted table if one is configured, otherwise from a range that defaults to
 * 1.
 */
using Infrastructure;
using System.Collections.Generic;

namespace RalsaNo
{
    public class LootSetChooser : LootSetBase
    {
        protected string path;

        public Dictionary<LootSetBase, float> SetChances { get; protected set; }
        public RangeValue ChooseAmount { get; protected set; }
        public Dictionary<int, float> ChooseAmountChances { get; protected set; }
        public bool Repeating { get; protected set; }

        public LootSetChooser(ConfigEntity config)
        {
            this.path = config.ConfigPath;

            ChooseAmount = config.GetValueOrDefault<RangeValue>("choices-amount", new RangeValue(1));
            ChooseAmountChances = ConfigUtils.ParseDictionarySpecificKey<int, float>(config, "choices-amount-chances");
            Repeating = config.GetValueOrDefault<bool>("allow-repeat", false);

            SetChances = new Dictionary<LootSetBase, float>();

            ConfigEntity childChances = config.GetValueOrDefault<ConfigEntity>("child-chances", null);
            MyStringBuilder builder = new MyStringBuilder();

            foreach (ConfigEntity child in config.GetChild("child-sets", false).GetChildEntities())
            {
                LootSetBase set = LootSetBase.Create(child);
                // A child weighs 1 when there is no child-chances block or no entry for its key.
                float chance = childChances == null ? 1 : childChances.GetValueOrDefault<float>(child.Key, 1);

                SetChances[set] = chance;
                builder.AddTextNextLine(child.Key + ": " + chance);
            }

        }

        public override Inventory GenerateLoot(ILootSetGenParams genParams)
        {
            // A non-empty choices-amount-chances table takes precedence over the choices-amount
            // range.
            int chosenAmount = ChooseAmountChances.Count == 0 ? ChooseAmount.GetRandomInt(null) : Utils.GetRandomByChances(ChooseAmountChances);
            Inventory resultInventory = new Inventory();

            //< Cycle through untill we filled up all choices
            foreach (LootSetBase set in Repeating ? Utils.GetMultiByChancesRecurring(SetChances, chosenAmount) : Utils.GetMultiNonRecurringByChances(SetChances, chosenAmount))
            {
                //< Generate the inventory for this set and add it
                resultInventory.AddInventory(set.GenerateLoot(genParams));
            }

            return resultInventory;
        }
    }
}
