/*
 * Loads a player perk whose level comes from the last character of its key. From config and
 * localized text it derives the perk's icon, name, description and primary stat. The primary stat
 * is the highest stat requirement, and PlayerStatType uses it to group perks under a stat.
 * GetRequirementsText builds a colored checklist of the prerequisite perk and of each stat
 * requirement, compared against the player character's current values, with GetColorStr wrapping
 * the color tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class PlayerPerkType : UnlockRequiringType, IHasIcon, IHasLevelIcon
    {
        /// <summary>
        /// The player perks modifiers this perk gives
        /// </summary>
        public ModifierSet Modifiers { get; protected set; }

        /// <summary>
        /// Which type has to have been purchased before you can see buy this one
        /// </summary>
        public PlayerPerkType Prereq { get; protected set; }

        /// <summary>
        /// Get the slot types this perk gives. E.g. extra slot for body, or a new slot
        /// </summary>
        public Dictionary<string, int> AddedEquipmentSlots { get; protected set; }

        /// <summary>
        /// Stat requirements to buy this perk
        /// </summary>
        public Dictionary<PlayerStatType, int> StatReqs { get; protected set; }

        /// <summary>
        /// Used for UI as well as other things 
        /// </summary>
        public int Level { get; protected set; }

        /// <summary>
        /// Used for UI as well as other things 
        /// </summary>
        public Sprite LevelIcon { get; protected set; }
        
        /// <summary>
        /// Return the highest stat requirement. This is used to show the perks, since they 
        /// must be purchased through the stat windows
        /// </summary>
        public PlayerStatType PrimaryStat { get; protected set; }

        /// <summary>
        /// The stat value required for the primary stat [set]
        /// </summary>
        public int PrimaryStatVal { get; protected set; }

        public PlayerPerkType() : base() { }

        protected override string TypeConfigKey => "perks";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            // Key "strength2" yields stem "strength" and level 2. A key ending in a non-digit,
            // such as "dodge", gets level 0 but still loses its last character in the stem.
            var keyStem = Key.Substring(0, Key.Length - 1);
            
            int level;
            if (!Int32.TryParse(Key.Substring(Key.Length - 1), out level))
                level = 0;
            
            Level = level;
            LevelIcon = GameUtils.GetLevelSprite(Level, 2);
            
            // The sprite name defaults to "perk_" plus the full key; when that finds nothing, the
            // skill sprite for the stem is tried.
            Icon = Utils.GetSprite("Sprites/Perks",
                configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "perk_" + Key));
            if (Icon == null)
            {
                Icon = GameUtils.GetSkillSprite("Sprites/Perks/skill_" + keyStem);
            }
            Modifiers = ModifierSet.CreateFromParentConfig(configEntity, "playerperk-" + Key);
            Prereq = configEntity.GetValueOrDefault<PlayerPerkType>(ConfigConstants.PropertyPrereq);
            AddedEquipmentSlots = ConfigUtils.ParseDictionary<int>(configEntity, ConfigConstants.PropertyEquipmentSlots);
            StatReqs = ConfigUtils.ParseDictionarySpecificKey<PlayerStatType, int>(configEntity, ConfigConstants.PropertyStatReqs);
            // Perks never require an unlock, whatever the base load set.
            IsRequiresUnlock = false;

            // Without stat requirements an exception is logged and PrimaryStat stays unset, so the
            // perk is returned by no stat's GetRelatedPerks.
            if (StatReqs.Count == 0)
            {
                Utils.LogException("Perk doesn't have stat req. Don't know where to show it.");
            }
            else
            {
                // The highest required value wins; on a tie, the stable sort keeps whichever entry
                // the dictionary enumerated first.
                var primaryStat = StatReqs.OrderByDescending(x => x.Value).FirstOrDefault();
                PrimaryStat = primaryStat.Key;
                PrimaryStatVal = primaryStat.Value;
            }

            string nameToTry = configEntity.GetValueOrDefault("name", $"{TypeConfigKey}.{Key}");
            string nameToTry2 = $"{TypeConfigKey}.{keyStem}";

            // Names are tried in order: the configured or default "perks.<key>" name, then the
            // stem name formatted with the level, then the raw key.
            Name = TextUtils.HasName(nameToTry)
                ? TextUtils.GetName(nameToTry)
                : TextUtils.HasName(nameToTry2)
                    ? TextUtils.GetText("perks.level-format", TextUtils.GetName(nameToTry2), level)
                    : Key;
            Description = GetSkillDesc();
        }

        public string GetRequirementsText()
        {
            MyStringBuilder builder = new MyStringBuilder();
            builder.AddTextNextParagraph("");

            if (Prereq != null)
            {
                // Green marks a met requirement and red an unmet one, both for the prerequisite
                // perk and for each stat; e.g. having 3 of a needed 5 shows a red "3 / 5".
                var hasPerkAlready = PlayerCharacter.Instance.SkillsManager.IsPerkOwned(Prereq);
                var colorStr = hasPerkAlready ? "#7DE286" : "#E27D7F";
                var textStr = TextUtils.GetText(hasPerkAlready ? "general.owned" : "general.missing");
                builder.AddTextNextLine(Prereq.Name + ": " + GetColorStr(colorStr, textStr));
            }

            foreach (var req in StatReqs)
            {
                var curStat = PlayerCharacter.Instance.SkillsManager.GetStat(req.Key);
                var colorStr = curStat >= req.Value ? "#7DE286" : "#E27D7F";
                var textStr = $"{curStat} / {req.Value}";
                builder.AddTextNextLine(req.Key.Name + ": " + GetColorStr(colorStr, textStr));
            }

            return builder.ToString();
        }

        protected string GetColorStr(string colorStr, string str)
        {
            // A null or empty color returns the text without tags.
            var colorStart = String.IsNullOrEmpty(colorStr) ? "" : "<color=" + colorStr + ">";
            var colorEnd = String.IsNullOrEmpty(colorStr) ? "" : "</color>";
            return $"{colorStart}{str}{colorEnd}";
        }

        protected string GetSkillDesc()
        {
            MyStringBuilder builder = new MyStringBuilder();
            builder.AddTextNextParagraph(base.Description);
            builder.AddTextNextParagraph("");

            if (Modifiers != null)
            {
                builder.AddTextNextParagraph(Modifiers.Desc);
            }

            // Only the first active ability among the modifier unlocks adds its full description.
            // The null-conditional chain yields null when any link is missing, and then nothing is
            // added.
            var activeCombatType = Modifiers?.Unlocks?.Unlocks?.Where(x => x is ActiveAbilityType).FirstOrDefault() as ActiveAbilityType;
            if (activeCombatType != null)
            {
                builder.AddTextNextParagraph(activeCombatType.FullDescription);
            }

            return builder.ToString();
        }
    }
}
