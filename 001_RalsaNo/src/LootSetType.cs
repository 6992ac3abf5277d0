/*
 * Defines a loot set type: after the base fields load, it builds its single added value from the
 * "loot-set" child of its "loot-sets" config entry.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class LootSetType : TypeBase
    {
        public LootSetBase LootSet { get; protected set; }

        public LootSetType() : base() { }

        protected override string TypeConfigKey => "loot-sets";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            LootSet = LootSetBase.Create(configEntity.GetChild("loot-set", false));
        }
    }
}
