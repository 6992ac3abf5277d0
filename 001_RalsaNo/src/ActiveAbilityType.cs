/*
 * Loads an ability definition from the "abilities" config section and exposes it for display and
 * use. LoadFromConfig must run before anything else. It takes a level from the key's last
 * character and resolves an icon, falling back to the key without that character. It reads
 * cooldown and optional charging settings, then builds the player action from its configured class
 * name and calls AfterConstructor on it. GenerateFullDescription joins base, charge, action and
 * cooldown text, and CanUseNow defers to that action.
 */
using UnityEngine;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public class ActiveAbilityType : UnlockRequiringType, IIconTextSlabData, IIdentifiable, IHasIcon, IHasLevelIcon
	{
		public string CooldownKey { get; protected set; }
		public float CooldownTime { get; protected set; }
		public bool Hidden { get; protected set; }
		public PlayerActionBase Action { get; protected set; }
		public AbilityChargeEffect ChargeEffect { get; protected set; }
		public HashSet<string> ModifierSpecifiers { get; protected set; }

		public int Level { get; protected set; }
		public Sprite LevelIcon { get; protected set; }

		protected override string TypeConfigKey => "abilities";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			Hidden = configEntity.GetValueOrDefault("hidden", false);
			// The key without its last character, used only for the fallback icon name. For
			// example, "dash2" falls back to "ability_dash". An empty key makes Substring throw
			// here.
			var baseName = Key.Substring(0, Key.Length - 1);
			// A trailing digit becomes the level: "dash2" gives 2, and "dash12" also gives 2. Any
			// other last character gives 0.
			Level = int.TryParse(Key.Substring(Key.Length - 1), out var level) ? level : 0;
			LevelIcon = GameUtils.GetLevelSprite(Level);
			// Tries the configured sprite, or "ability_" plus the full Key. A null result triggers
			// the base-name fallback below.
			Icon = Utils.GetSprite("Sprites/Abilities", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "ability_" + Key), true);
			if (Icon == null)
				Icon = Utils.GetSpriteWithFallback("Sprites/Abilities", "ability_" + baseName, "ability_missingimage", hidden: Hidden);
			CooldownTime = configEntity.GetValueOrDefault("cooldown.time", 0f);
			// Without a cooldown.type value, the cooldown key defaults to this ability's own Key.
			CooldownKey = configEntity.GetValueOrDefault("cooldown.type", Key);
			// Stays null when there is no charging child, and GetChargeDescription relies on that
			// null to return empty text.
			ChargeEffect = configEntity.HasConfigEntityChild("charging") ? new AbilityChargeEffect(configEntity.GetChild("charging", false), this) : null;
			var action = configEntity.GetValue<ConfigEntity>("action");
			var actionClass = action.GetValue<string>(InfraConfigConstants.PropertyClass);
			// The action child is required. Its class name picks the PlayerActionBase subtype,
			// which is instantiated with the action config and this ability. AfterConstructor is
			// called only once the object exists.
			Action = Utils.InstantiateByClass<PlayerActionBase>(actionClass, typeof(PlayerActionBase), action, this);
			Action.AfterConstructor();
			ModifierSpecifiers = ConfigUtils.ParseSet(configEntity, "modifier-specifiers");
		}

		public override string GenerateFullDescription()
		{
			var text = new MyStringBuilder();
			text.AddTextNextParagraph(base.GenerateFullDescription());
			text.AddTextNextParagraph(GetChargeDescription());
			text.AddTextNextLine(Action.FullDescription);
			text.AddTextNextLine(GetCooldownDescription());
			return text.ToString();
		}

		public bool CanUseNow()
		{
			return Action.CanUseNow();
		}

		string IIconTextSlabData.GetDisplayText()
		{
			// Returns empty text, so icon-text slabs show no label for abilities.
			return "";
		}

		private string GetChargeDescription()
		{
			if (ChargeEffect == null)
				return "";

			return TextUtils.GetText("abilities.charging-format", ChargeEffect.ChargeTime);
		}

		private string GetCooldownDescription()
		{
			// A zero or negative cooldown, including the 0 default, produces no cooldown line.
			if (CooldownTime <= 0)
				return "";
			return TextUtils.GetText("abilities.cooldown-format", CooldownTime);
		}
	}
}
