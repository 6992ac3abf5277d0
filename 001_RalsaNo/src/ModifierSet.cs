/*
 * Bundles the effects a config "modifiers" block can grant: stat modifiers, global storage
 * capacity, unlocks and skill points, plus two description strings built once at construction.
 * Sets come from config through CreateFromParentConfig or as prefixed copies through
 * CopyWithAddedPrefix. The protected constructors fill the properties and then call GetDesc, so
 * the descriptions reflect the properties as set at that point.
 */
using Infrastructure;
using System.Collections.Generic;

namespace RalsaNo {
    public class ModifierSet {
        public List<StatModifierInstance> StatModifiers { get; protected set; }
        public Inventory GlobalCapacityChange { get; protected set; }
        public UnlocksDef Unlocks { get; protected set; }
        public string Desc { get; protected set; }
        public string DescWithUnlocks { get; protected set; }
        public int AddedSkillPoints { get; protected set; }

        public static ModifierSet CreateFromParentConfig(ConfigEntity parentConfig, string identifierPrefix, bool allowNull = true) {
            // Returns null when the parent has no "modifiers" child; with allowNull false that
            // case is also logged as an exception.
            var res = parentConfig.HasChild("modifiers") ? new ModifierSet(parentConfig.GetChild("modifiers"), identifierPrefix) : null;
            if (!allowNull && res == null) {
                Utils.LogException("Modifiers set null where it's not allowed: " + parentConfig.Key + " - " + identifierPrefix);
            }
            return res;
        }

        public static ModifierSet CopyWithAddedPrefix(ModifierSet old, string addedPrefix) {
            if (old == null) {
                return null;
            }
            return new ModifierSet(old, addedPrefix);
        }

        protected ModifierSet(IEnumerable<StatModifierInstance> statModifiers) {
            this.StatModifiers = new List<StatModifierInstance>(statModifiers);
            // Stat-only sets get an empty capacity inventory, zero skill points and no unlocks.
            this.GlobalCapacityChange = new Inventory();
            this.AddedSkillPoints = 0;
            this.Desc = this.GetDesc();
            this.DescWithUnlocks = this.GetDesc(addUnlocks: true);
        }

        protected ModifierSet(ConfigEntity configEntity, string identifierPrefix) {
            // Missing "stats" or "global-capacity" children leave those properties null, which
            // GetDesc and ModifiersManager both skip.
            this.StatModifiers = configEntity.HasChild("stats") ? StatModifierInstance.CreateStatsSetFromConfig(configEntity.GetChild("stats"), identifierPrefix) : null;
            if (configEntity.HasChild("global-capacity")) {
                this.GlobalCapacityChange = GameUtils.ParseInventory(configEntity, "global-capacity");
            }
            this.Unlocks = UnlocksDef.CreateFromModifiersConfig(configEntity);
            this.AddedSkillPoints = configEntity.GetValueOrDefault<int>("skill-points", 0);
            this.Desc = this.GetDesc();
            this.DescWithUnlocks = this.GetDesc(addUnlocks: true);
        }

        protected ModifierSet(ModifierSet old, string addedPrefix) {
            // Stat identifiers get the prefix, so the copy's modifiers compare unequal to the
            // original's. The capacity inventory is shared with the original, and Unlocks stays
            // null, so copies carry no unlock.
            this.StatModifiers = StatModifierInstance.CopyWithAddedPrefix(old.StatModifiers, addedPrefix);
            this.GlobalCapacityChange = old.GlobalCapacityChange;
            this.AddedSkillPoints = old.AddedSkillPoints;
            this.Desc = this.GetDesc();
            this.DescWithUnlocks = this.GetDesc(addUnlocks: true);
        }

        protected string GetDesc(bool addUnlocks = false) {
            var str = new MyStringBuilder();
            if (this.StatModifiers != null) {
                foreach (var stat in this.StatModifiers) {
                    str.AddTextNextLine(stat.text);
                }
            }
            if (this.GlobalCapacityChange != null) {
                foreach (var item in this.GlobalCapacityChange) {
                    str.AddTextNextLine(this.GetCapacityText(item.ItemType, item.Amount));
                }
            }
            // Skill points appear only when nonzero, passed through GetPlusMinusText into the
            // "modifiers.skill-points" text.
            if (this.AddedSkillPoints != 0) {
                str.AddTextNextLine(TextUtils.GetText("modifiers.skill-points", GameUtils.GetPlusMinusText(this.AddedSkillPoints)));
            }
            if (addUnlocks) {
                // The paragraph break is added even when Unlocks is null.
                str.AddTextNextParagraph("");
                if (this.Unlocks != null) {
                    str.AddTextNextLine(this.Unlocks.Desc);
                }
            }
            return str.ToString();
        }

        protected string GetCapacityText(ItemType item, int amount) {
            // Formats one capacity line through the "modifiers.capacity-format" text with the item
            // name and amount.
            return TextUtils.GetText("modifiers.capacity-format", item.Name, amount);
        }
    }
}
