/*
 * Loads a player stat with its icon, per-level modifiers and maximum value, and builds its
 * description from the base text plus the per-level modifier text. GetRelatedPerks lists the perks
 * whose primary stat is this one, ordered by required value; it computes the list on the first
 * call and caches it in relatedPerks.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class PlayerStatType : TypeBase, IHasIcon
    {
        protected List<PlayerPerkType> relatedPerks;
        public Sprite Icon { get; private set; }
        public ModifierSet ModifiersPerLevel{ get; protected set; }
        public int MaxValue { get; protected set; }

        public PlayerStatType() : base()
        {
        }

        protected override string TypeConfigKey => "playerstats";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            Icon = Utils.GetSprite("Sprites/Perks",
                configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "playerstat_" + Key), false);
            ModifiersPerLevel = ModifierSet.CreateFromParentConfig(configEntity, "playerstat-" + Key);
            // Defaults to 10 when "max-value" is absent.
            MaxValue = configEntity.GetValueOrDefault<int>("max-value", 10);
            Description = GetSkillDesc();
        }

        protected string GetSkillDesc()
        {
            MyStringBuilder builder = new MyStringBuilder();
            // Reads the Description set during the base load; LoadFromConfig then replaces it with
            // this combined text.
            builder.AddTextNextParagraph(Description);
            builder.AddTextNextParagraph(TextUtils.GetText("windows.skills.per-level"));

            if (ModifiersPerLevel != null)
            {
                builder.AddTextNextLine(ModifiersPerLevel.Desc);
            }

            return builder.ToString();
        }

        public IEnumerable<PlayerPerkType> GetRelatedPerks()
        {
            // Perks requiring 2, 5 and 3 of this stat come back ordered 2, 3, 5. Later calls
            // return the cached list without querying the types manager again.
            return relatedPerks ??=
                TypesManager.Instance.GetAllEntities<PlayerPerkType>().Where(x => x.PrimaryStat == this)
                    .OrderBy(x => x.PrimaryStatVal).ToList();
        }
    }
}
