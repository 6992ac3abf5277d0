/*
 * Reads a construction menu category from the "constructioncategories" config section: an icon, a
 * sort order defaulting to 1000, and an optional default construction key. GetAllOptions finds its
 * members by scanning every ConstructionType for one whose Category is this instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class ConstructionCategoryType : TypeBase, ITextSlabContent, IIdentifiable, IHasIcon
	{
		public Sprite Icon { get; private set; }
		public float Order { get; private set; }

		public string DefaultConstructionKey { get; private set; }

		public override string TextSlabHover => Hover;

		protected override string TypeConfigKey => "constructioncategories";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			Icon = Utils.GetSprite("Sprites/Construction", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "buildcat_" + Key));
			Order = configEntity.GetValueOrDefault(ConfigConstants.PropertyOrder, 1000f);
			DefaultConstructionKey = configEntity.GetValueOrDefault(ConfigConstants.PropertyDefault, (string) null);
		}

		public IEnumerable<ConstructionType> GetAllOptions()
		{
			// A lazy LINQ query, so the scan runs again each time the result is enumerated.
			return TypesManager.Instance.GetAllEntities<ConstructionType>().Where(x => x.Category == this);
		}
	}
}
