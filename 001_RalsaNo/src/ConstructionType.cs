/*
 * Defines a buildable blueprint from the "constructions" config section. It holds the placed map
 * object, costs, build time, random rotation, category, experience value and missions triggered on
 * build. Name and descriptions are copied from the constructed object, so that object must resolve
 * and be loaded when this loads. The text hover and the widget hover, which DoDisplay and
 * HoverGenericGetter share, both combine costs with descriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class ConstructionType : UnlockRequiringType, ITextSlabContent, IIdentifiable, IGamepediaEntry, IHasIcon, IHasComplexHover
	{
		public MapObjectType ConstructedObject { get; protected set; }
		public Inventory Costs { get; protected set; }
		public float BuildTime { get; protected set; }
		public bool RandomRotation { get; protected set; }
		public ConstructionCategoryType Category { get; protected set; }
		public int ExpValue { get; protected set; }
		public virtual HashSet<PlayerMissionType> MissionsOnBuild { get; protected set; }

		public System.Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter => GetComplexHover;

		/// <summary>
		/// Rebuilt on every read: costs first, then this type's component descriptions, then the
		/// constructed object's.
		/// </summary>
		public override string TextSlabHover =>
			new MyStringBuilder()
				.AddText(TextConstants.Costs)
				.AddTextNextLine(Costs.ToString())
				.AddTextNextParagraph(GetAllComponentsDescriptions())
				.AddTextNextParagraph(ConstructedObject.GetAllComponentsDescriptions()).ToString();

		protected override string TypeConfigKey => "constructions";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			// Uses build_missingimage when neither the configured sprite nor "build_" plus Key is
			// found.
			Icon = Utils.GetSpriteWithFallback("Sprites/Construction", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "build_" + Key), "build_missingimage");
			ConstructedObject = configEntity.GetValue<MapObjectType>(ConfigConstants.PropertyMapObject);
			Costs = GameUtils.ParseInventory(ConfigUtils.ParseDictionary<int>(configEntity, ConfigConstants.PropertyCosts));
			BuildTime = configEntity.GetValueOrDefault(ConfigConstants.PropertyTime, 0f);
			RandomRotation = configEntity.GetValueOrDefault(ConfigConstants.PropertyRandomRotation, false);
			Category = configEntity.GetValue<ConstructionCategoryType>(ConfigConstants.PropertCategory);
			ExpValue = configEntity.GetValueOrDefault(ConfigConstants.PropertyExperienceValue, 0);
			MissionsOnBuild = ConfigUtils.ParseSetType<PlayerMissionType>(configEntity, "missions-on-build");

			UnlockTypeIcon = Utils.GetSprite("Sprites/Ui", "unlock-type-build");

			// A missing small variant of the icon only logs a warning, and loading continues.
			if (Utils.GetSprite("Sprites/Small", Icon.name + "_small", true) == null)
			{
				Debug.LogWarning("Construction icon missing small: " + Key);
			}

			// Replaces the Name, Description and full-description values from base loading with
			// the constructed object's text.
			Name = ConstructedObject.Name;
			Description = ConstructedObject.Description;
			_fullDesc = ConstructedObject.FullDescription;
		}

		public void DoDisplay(DisplayBuilderScript displayBuilder)
		{
			displayBuilder.Initialize(GetComplexHover());
		}

		/// <summary>
		/// Builds a new list on each call. The object's own widget data goes between the subtitle
		/// and the costs, which are shown with the shared inventory passed alongside.
		/// </summary>
		private IEnumerable<DisplayBuilderWidgetData> GetComplexHover()
		{
			var widgetsData = new List<DisplayBuilderWidgetData>();
			widgetsData.AddTitleWithIcon(TextUtils.GetText("general.construction-blueprint"), Utils.GetSprite("Sprites/Buttons", "main_button_build"));
			widgetsData.AddSubtitle(Name);
			widgetsData.AddRange(ConstructedObject.GetDisplayBuilderDescriptionData());
			widgetsData.AddCostsAndCreateCostsContainer(Costs, GameUtils.SharedInventory);
			return widgetsData;
		}

		int IGamepediaEntry.Id => Id;
	}
}
