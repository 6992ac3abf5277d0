/*
 * Production recipe loaded from config: produced items, costs, time and flags. When the config
 * gives no name, description or icon, these fall back to the first produced item. LoadFromConfig
 * must run before the properties are read. The recipe can also find the building types whose
 * production components list it, caching that set on first use, and it builds the hover widgets:
 * title, name, those buildings, costs and outputs, and description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.Assertions;

namespace RalsaNo
{
    public class ProductionType : UnlockRequiringType, ITextSlabContent, IGamepediaEntry, IHasLevelIcon, IHasComplexHover
    {
        public AccurateInventory ProducedItems { get; protected set; }

        public AccurateInventory Costs { get; protected set; }

        public float ProductionTime { get; protected set; }

        public bool IsAuto { get; protected set; }

        public HashSet<string> ModifierSpecifiers { get; protected set; }

        public bool IsSuppressOutputFullWarning { get; protected set; }
        public bool IsResearch { get; protected set; }

        public Sprite LevelIcon { get; protected set; }

        public Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter
        {
            get => GetComplexHover;
        }

        /// <summary>
        /// Null until ContainingBuildings is first read. After that it keeps the scan result, so
        /// building types added later are not picked up.
        /// </summary>
        protected HashSet<MapObjectType> _containingBuilding;
        public HashSet<MapObjectType> ContainingBuildings => _containingBuilding ??= GetContainingBuildings();

        public override string TextSlabHover => Costs.ToString();

        protected override string TypeConfigKey => "productions";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            ProducedItems = AccurateInventory.FromDict(configEntity.ParseDictionary<float>(ConfigConstants.PropertyProducedItems));
            Costs = AccurateInventory.FromDict(configEntity.ParseDictionary<float>(ConfigConstants.PropertyCosts));
            // A missing time defaults to one game cycle, GameConfig.CycleTimeInSeconds.
            ProductionTime = configEntity.GetValueOrDefault(ConfigConstants.PropertyTime, GameConfig.CycleTimeInSeconds);
            IsAuto = configEntity.GetValueOrDefault(ConfigConstants.PropertyAuto, true);
            IsSuppressOutputFullWarning = configEntity.GetValueOrDefault("suppress-full-warning", false);
            IsResearch = configEntity.GetValueOrDefault("is-research", false);
            UnlockTypeIcon = Utils.GetSprite("Sprites/Ui", "unlock-type-production");

            // The name key defaults to items.<Key>. Name checks HasName, but Description checks
            // HasKey, so the two can come from different sources. With nothing produced, both
            // fallbacks are null.
            string nameString = configEntity.GetValueOrDefault(ConfigConstants.PropertyName, $"items.{Key}");
            Name = nameString.HasName() ? nameString.GetName() : ProducedItems.values.Keys.FirstOrDefault()?.Name;
            Description = nameString.HasKey() ? nameString.GetDesc() : ProducedItems.values.Keys.FirstOrDefault()?.Description;

            // This is only a warning. Loading goes on, and the fallbacks for name, description and
            // icon become null.
            if (ProducedItems.values.Count == 0)
                Debug.LogWarning("Nothing to produce: " + Key);

            string spriteName = configEntity.GetValueOrDefault<string>(ConfigConstants.PropertySprite);
            Icon = spriteName != null
                ? Utils.GetSprite("Sprites/Items", spriteName)
                : ProducedItems.values.Keys.FirstOrDefault()?.Icon;
            // LevelIcon is set only on the fallback path. An explicit sprite leaves it null.
            LevelIcon = spriteName == null ? ProducedItems.values.Keys.FirstOrDefault()?.LevelIcon : null;

            ModifierSpecifiers = configEntity.ParseSet("modifier-specifiers");
            // Every recipe also answers to the specifier prod-<Key>; for example, a recipe with
            // key smelt adds prod-smelt.
            ModifierSpecifiers.Add("prod-" + Key);
        }

        public override string GetDescriptionText()
        {
            return "";
        }

        public void DoDisplay(DisplayBuilderScript displayBuilder)
        {
            displayBuilder.Initialize(GetComplexHover());
        }

        /// <summary>
        /// Checks each MapObjectType's component types that are production components. It looks for
        /// a ComponentConfigData whose productionTypes contains this recipe. After the first match,
        /// the building is added and the scan moves on to the next building, so a building with two
        /// matching components is added once.
        /// </summary>
        protected HashSet<MapObjectType> GetContainingBuildings()
        {
            var result = new HashSet<MapObjectType>();
            foreach (var mapObjectType in TypesManager.Instance.GetAllEntities<MapObjectType>())
            {
                foreach (Type componentType in mapObjectType.componentsConfigs.Keys)
                {
                    bool found = false;
                    if (typeof(MapObjectComponentProduction).IsAssignableFrom(componentType))
                    {
                        foreach (var componentConfigValue in mapObjectType.componentsConfigs[componentType].Values)
                        {
                            if (componentConfigValue is MapObjectComponentProduction.ComponentConfigData componentConfigData)
                            {
                                if (componentConfigData.productionTypes.Contains(this))
                                {
                                    result.Add(mapObjectType);
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (found)
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilt on each call. The buildings line joins building names with commas and reads
        /// ContainingBuildings, so the first hover triggers the scan.
        /// </summary>
        private IEnumerable<DisplayBuilderWidgetData> GetComplexHover()
        {
            var data = new List<DisplayBuilderWidgetData>();

            data.AddTitleWithIcon("general.production-recipe".GetText(),
                Utils.GetSprite("Sprites/Construction", "buildcat_production"));

            data.AddSubtitle(Name);
            data.AddText("general.produced-at".GetText(string.Join(", ", ContainingBuildings.Select(x => x.Name).ToArray())));
            data.AddProductionArea(Costs, ProducedItems);

            data.AddText(Description);

            return data;
        }

        /// <summary>
        /// Explicit implementation that passes the inherited Id through to IGamepediaEntry.
        /// </summary>
        int IGamepediaEntry.Id => Id;
    }
}
