/*
 * Reads a crafting category from the "crafting-categories" config section, with a sort order
 * defaulting to 1000 and a required is-manual flag. GetAllOptions lists the CraftingType recipes
 * whose Category is this instance, re-scanning on each enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
	public class CraftingCategoryType : TypeBase, ITextSlabContent, IIdentifiable
	{
		public float Order { get; private set; }
		public bool IsManual { get; private set; }

		public override string TextSlabHover => Hover;

		protected override string TypeConfigKey => "crafting-categories";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			Order = configEntity.GetValueOrDefault(ConfigConstants.PropertyOrder, 1000f);
			IsManual = configEntity.GetValue<bool>("is-manual");
		}

		public IEnumerable<CraftingType> GetAllOptions()
		{
			return TypesManager.Instance.GetAllEntities<CraftingType>().Where(x => x.Category == this);
		}
	}
}
