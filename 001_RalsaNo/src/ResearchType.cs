/*
 * Research node loaded from config: start costs, research points, modifiers, prerequisites and
 * grid position. LoadFromConfig builds UnlockIcons from the modifiers' shown unlocks and an
 * optional bonus entry, then uses that list as the fallback for icon and name.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ResearchType : UnlockRequiringType
    {
        public Inventory StartCosts { get; protected set; }
        public int ResearchPoints { get; protected set; }
        public ModifierSet Modifiers { get; protected set; }
        public HashSet<ResearchType> Prereqs { get; protected set; }
        public GridPosition Position { get; protected set; }
        public bool Special { get; protected set; }

        public MyContainer<IIconTextSlabData> UnlockIcons { get; protected set; }

        protected override string TypeConfigKey => "research";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            // This is only logged. Loading continues, and the base class default of true for
            // requires-unlock applies.
            if (!configEntity.HasPath("requires-unlock"))
            {
                Utils.LogException("Research {0} doesn't have requires-unlock. Does it have a definition in Research.json?",
                    this.Key);
            }

            StartCosts = GameUtils.ParseInventory(configEntity.ParseDictionary<int>("costs"));
            // A missing time defaults to 5 research points.
            ResearchPoints = configEntity.GetValueOrDefault("time", 5);
            Modifiers = ModifierSet.CreateFromParentConfig(configEntity, $"research-{Key}");
            Prereqs = configEntity.ParseSetType<ResearchType>("prereqs");
            Position = configEntity.GetValueOrDefault<GridPosition>("position", null);
            Special = configEntity.GetValueOrDefault("special", false);

            // Special nodes may leave out a position. For any other node, the error is logged and
            // Position stays null.
            if (!Special && Position == null)
            {
                Debug.LogError("Research doesn't have position: " + Key);
            }

            UnlockIcons = new MyContainer<IIconTextSlabData>();
            // Name of the first shown unlock, used below as the fallback name.
            string unlockName = null;
            if (Modifiers?.Unlocks?.Unlocks != null)
            {
                Modifiers.Unlocks.Unlocks.Where(x => x.ShowUnlock).Iterate(x =>
                {
                    if (unlockName == null)
                        unlockName = x.Name;
                    UnlockIcons.Add(x);
                });
            }

            // The bonuses entry is added only when the modifiers have a description, and it comes
            // after any unlock entries.
            if (!string.IsNullOrEmpty(Modifiers?.Desc))
                UnlockIcons.Add(new IconTextSlabData(Utils.GetSprite("Sprites/Ui", "unlock_bonus"),
                    "bonuses", "general.unlock-bonuses".GetText(), Modifiers.Desc));

            // The sprite name defaults to research_<Key>. If no sprite comes back, the icon of the
            // first UnlockIcons entry is used.
            Icon = Utils.GetSprite("Sprites/Research",
                configEntity.GetValueOrDefault<string>(ConfigConstants.PropertySprite, $"research_{Key}"),
                true);
            if (Icon == null)
            {
                Icon = UnlockIcons.FirstOrDefault()?.Icon;
            }

            string nameKey = configEntity.GetValueOrDefault<string>(ConfigConstants.PropertyName, $"research.{Key}.name");
            // Falls back to the first shown unlock's name. If that is also null, it uses the raw
            // Key and logs an error.
            Name = nameKey.HasKey() ? nameKey.GetText() : unlockName;
            if (Name == null)
            {
                Debug.LogError("Can't find name for research: " + Key);
                Name = Key;
            }
        }
    }
}
