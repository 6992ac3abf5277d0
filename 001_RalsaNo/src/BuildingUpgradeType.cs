/*
 * Defines one level of a building upgrade read from the "upgrades" config section. The key is
 * split at its last hyphen into a building key and a level. Those give the display name, the
 * previous level as a prerequisite, and the Name of the base building. ContainingBuildings is
 * computed lazily from every map object whose upgradable components list this upgrade. DoDisplay
 * builds an info panel from name, description, those buildings and costs.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
	public class BuildingUpgradeType : UnlockRequiringType, IGamepediaEntry, IIdentifiable
	{
		public Inventory Costs { get; protected set; }
		public ModifierSet Modifiers { get; protected set; }
		public BuildingUpgradeType Prereq { get; protected set; }
		protected HashSet<MapObjectType> _containingBuilding;
		/// <summary>
		/// Computed on first access by scanning all map object types, then cached and never
		/// refreshed. It should first be read after all types are loaded.
		/// </summary>
		public HashSet<MapObjectType> ContainingBuildings => _containingBuilding ?? (_containingBuilding = GetContainingBuildings());
		protected override string TypeConfigKey => "upgrades";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			Costs = GameUtils.ParseInventory(ConfigUtils.ParseDictionary<int>(configEntity, ConfigConstants.PropertyCosts));
			Modifiers = ModifierSet.CreateFromParentConfig(configEntity, $"upgrade-{Key}", true);
			// For "forge-3", LastIndexOf gives 5 and splitIdx 6, so baseName is "forge" and level
			// is 3. A key with no hyphen gives splitIdx 0, and the Substring below throws.
			var splitIdx = Key.LastIndexOf("-") + 1;
			var baseName = Key.Substring(0, splitIdx - 1);
			var baseType = TypesManager.GetByKeyWithNull<MapObjectType>(baseName);
			// int.Parse throws if the text after the last hyphen is not a whole number.
			var level = int.Parse(Key.Substring(splitIdx));
			// Levels 1 and 2 get no prerequisite. Level 3 points at baseName-2, level 4 at
			// baseName-3, and so on.
			if (level > 2)
			{
				Prereq = TypesManager.GetByKeyWithNull<BuildingUpgradeType>($"{baseName}-{level - 1}");
			}
			// The building key must resolve to a MapObjectType, because its Name is read here.
			Name = $"{baseType.Name} {TextUtils.GetText("widgets.upgrades.level", level)}";
			// GetDesc starts from the Description set by base loading and appends the modifier
			// text, so it must run after Modifiers is assigned.
			Description = GetDesc();
		}

		public ModifierSet GetModifiersWithAddedPrefix(string prefix)
		{
			return ModifierSet.CopyWithAddedPrefix(Modifiers, prefix);
		}

		public void DoDisplay(DisplayBuilderScript displayBuilder)
		{
			var widgetsData = new List<DisplayBuilderWidgetData>();
			widgetsData.AddTitleCentered(Name);
			widgetsData.AddText(Description);
			widgetsData.AddSeparator();
			widgetsData.AddSubtitle(TextUtils.GetText("widgets.upgrades.buildings"));
			widgetsData.AddText(string.Join("\n", ContainingBuildings.Select(x => x.Name).ToArray()));
			widgetsData.AddSeparator();
			widgetsData.AddSubtitle(TextUtils.GetText("general.costs"));
			widgetsData.AddCostsAndCreateCostsContainer(Costs, GameUtils.SharedInventory);
			displayBuilder.Initialize(widgetsData);
		}

		protected string GetDesc()
		{
			var text = new MyStringBuilder();
			text.AddTextNextParagraph(Description);
			if (Modifiers != null)
			{
				text.AddTextNextParagraph(Modifiers.Desc);
			}
			return text.ToString();
		}

		protected HashSet<MapObjectType> GetContainingBuildings()
		{
			var res = new HashSet<MapObjectType>();
			// The break ensures each building is added at most once and skips its remaining
			// upgradable components after a match.
			foreach (var k in TypesManager.Instance.GetAllEntities<MapObjectType>())
			{
				foreach (var comp in k.TypeComponents.GetComponentsOfType<MapObjTypeComponentUpgradable>())
				{
					if (comp.Upgrades.Contains(this))
					{
						res.Add(k);
						break;
					}
				}
			}
			return res;
		}

		int IGamepediaEntry.Id => Id;
	}
}
