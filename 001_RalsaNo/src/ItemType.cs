/*
 * Reads an item definition from the "items" config section. It sets the icon, a level from the
 * key's last digit, global and negative-amount flags, cart settings, an equip slot and modifier
 * specifiers. IsEquipableInSlot uses exact string equality, so an item with no equip slot matches
 * a null slot argument.
 */
using UnityEngine;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public class ItemType : TypeBase, IHasIcon, IHasLevelIcon
	{
		public Sprite Icon { get; private set; }
		public bool IsGlobal { get; private set; }
		public bool AllowNegative { get; private set; }
		public string EquipSlot { get; private set; }
		public bool CanCart { get; private set; }

		public HashSet<string> ModifierSpecifiers { get; protected set; }

		public int Level { get; protected set; }
		public Sprite LevelIcon { get; protected set; }

		public string CartPrefab { get; private set; }

		protected override string TypeConfigKey => "items";

		public ItemType()
		{
		}

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			var baseName = Key.Substring(0, Key.Length - 1);
			// Key "ore3" gives level 3 and falls back to the icon item_ore. A last character that
			// is not a digit gives level 0.
			Level = int.TryParse(Key.Substring(Key.Length - 1), out var level) ? level : 0;
			LevelIcon = GameUtils.GetLevelSprite(Level);
			Icon = Utils.GetSprite("Sprites/Items", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "item_" + Key), true);
			if (Icon == null)
				Icon = Utils.GetSpriteWithFallback("Sprites/Items", "item_" + baseName, "item_missingimage");
			IsGlobal = configEntity.GetValueOrDefault("global", false);
			// Negative amounts can be allowed only for global items. For other items the
			// allownegative setting is not read.
			AllowNegative = IsGlobal ? configEntity.GetValueOrDefault("allownegative", false) : false;
			// Items can go in carts unless cancart is set to false.
			CanCart = configEntity.GetValueOrDefault("cancart", true);
			EquipSlot = configEntity.GetValueOrDefault<string>("equipslot", null);
			CartPrefab = configEntity.GetValueOrDefault<string>("cartprefab", null);
			ModifierSpecifiers = ConfigUtils.ParseSet(configEntity, "modifier-specifiers");
		}

		public bool IsEquipableInSlot(string slotType)
		{
			return EquipSlot == slotType;
		}
	}
}
