/*
 * Defines a crafting recipe from the "crafting" config section. Loading cuts the output down to
 * one item type. It takes the name, descriptions and icon from a localization entry or configured
 * sprite when present, and otherwise from that produced item. It also reads costs, time, loot and
 * ruins settings, and the required category. GetComplexHover feeds both DoDisplay and
 * HoverGenericGetter, preferring costs from the crafting manager over the configured ones.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class CraftingType : UnlockRequiringType, IGamepediaEntry, IIdentifiable, IIconTextSlabData, IHasIcon, IHasLevelIcon, IHasComplexHover
	{
		public Inventory ProducedItems { get; protected set; }
		public Inventory Costs { get; protected set; }
		public float ProductionTime { get; protected set; }
		public CraftingCategoryType Category { get; protected set; }
		public Sprite LevelIcon { get; protected set; }

		public System.Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter => GetComplexHover;

		public ItemType UpgradedItem { get; protected set; }
		public float IncreasingCostsMul { get; protected set; }
		public string LootCategory { get; protected set; }
		public int LootDifficulty { get; protected set; }
		public bool IgnoreDifficultyInChances { get; protected set; }

		public string PreferredType { get; protected set; }

		public IReadOnlyItemInstance CraftedItem { get; protected set; }

		protected override string TypeConfigKey => "crafting";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			ProducedItems = GameUtils.ParseInventory(ConfigUtils.ParseDictionary<int>(configEntity, ConfigConstants.PropertyProducedItems));
			// Extra outputs are dropped with a logged error. A recipe listing two item types keeps
			// only the first one in the inventory, with its amount.
			if (ProducedItems.TypesCount > 1)
			{
				Debug.LogErrorFormat("Crafting recipe {0} creates more than one item - not supported, only first one will be kept", Key);
				var newInv = new Inventory();
				newInv.AddItem(ProducedItems.First().ItemType, ProducedItems.First().Amount);
				ProducedItems = newInv;
			}
			// CraftedItem is the single remaining output entry.
			CraftedItem = ProducedItems.First();
			Costs = GameUtils.ParseInventory(ConfigUtils.ParseDictionary<int>(configEntity, ConfigConstants.PropertyCosts));
			ProductionTime = configEntity.GetValueOrDefault(ConfigConstants.PropertyTime, 0f);
			UpgradedItem = configEntity.GetValueOrDefault<ItemType>("upgraded-item", null);
			// The localization key defaults to items.<Key>.name, so key "rope" looks up
			// items.rope.name.
			var loc = configEntity.GetValueOrDefault(ConfigConstants.PropertyName, $"items.{Key}.name");
			// Uses the localized name when the key exists, and otherwise the produced item's name.
			// The two description lines below apply the same rule through HasDesc.
			Name = TextUtils.HasKey(loc) ? TextUtils.GetText(loc) : ProducedItems.FirstOrDefault()?.ItemType.Name;
			Description = TextUtils.HasDesc(loc) ? TextUtils.GetDesc(loc) : ProducedItems.FirstOrDefault()?.ItemType.Description;
			_fullDesc = TextUtils.HasDesc(loc) ? TextUtils.GetDesc(loc) : ProducedItems.FirstOrDefault()?.ItemType.FullDescription;

			var spritePath = configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, (string)null);
			// A configured sprite replaces the item icon and also leaves LevelIcon null. Without
			// one, both come from the produced item.
			Icon = spritePath != null ? Utils.GetSprite("Sprites/Items", spritePath) : ProducedItems.FirstOrDefault()?.ItemType.Icon;
			LevelIcon = spritePath == null ? ProducedItems.FirstOrDefault()?.ItemType.LevelIcon : null;
			IncreasingCostsMul = configEntity.GetValueOrDefault("increasing-costs-mul", 1f);
			
			LootCategory = configEntity.GetValueOrDefault<string>("loot-category", null);
			PreferredType = configEntity.GetValueOrDefault<string>("ruins-type", null);
			// LootDifficulty defaults to 0 when no difficulty is configured.
			LootDifficulty = configEntity.GetValueOrDefault("difficulty", 0);
			IgnoreDifficultyInChances = configEntity.GetValueOrDefault("ignore-diff-in-chance", false);

			Category = configEntity.GetValue<CraftingCategoryType>("category");
			UnlockTypeIcon = Utils.GetSprite("Sprites/Ui", "unlock-type-crafting");
		}

		public void DoDisplay(DisplayBuilderScript displayBuilder)
		{
			displayBuilder.Initialize(GetComplexHover());
		}

		public string GetDisplayText() { return Name; }

		public override string GenerateHoverText(string extras = null)
		{
			// The hover is the produced item's hover, and the extras argument is not used.
			return ProducedItems.FirstOrDefault()?.Hover;
		}

		private IEnumerable<DisplayBuilderWidgetData> GetComplexHover()
		{
			var widgetsData = new List<DisplayBuilderWidgetData>();
			widgetsData.AddTitleWithIcon(TextUtils.GetText("general.crafting-recipe"), Utils.GetSprite("Sprites/Buttons", "main_button_crafting"));
			widgetsData.AddSubtitle(Name);
			widgetsData.AddItemList(ProducedItems);
			widgetsData.AddText(FullDescription);
			// Falls back to the configured Costs when there is no CraftingManager or it returns
			// null costs for this recipe.
			widgetsData.AddCostsAndCreateCostsContainer(SystemsManager.Instance.CraftingManager?.GetCraftingCosts(this) ?? Costs, GameUtils.SharedInventory);
			return widgetsData;
		}

		int IGamepediaEntry.Id => Id;
	}
}
