/*
 * Holds a biome's map-generation settings read from the "biomes" config section. These cover the
 * generator and post-processing names, island and enemy set tables, resource spawn levels and
 * distances, raid plans, relic chances and resources that must appear. Most tables are
 * RangeDefintions built from a config child. Some are built through a factory lambda that turns
 * each entry into its value. BiomeSpecificResourceSpawnDefs is one such value, pairing one
 * res-levels entry with the biome-wide res-distances table.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
	/// <summary>
	/// Resource spawn settings for one range entry: a required total, a level range per spawn type
	/// and a distance range per spawn type.
	/// </summary>
	public class BiomeSpecificResourceSpawnDefs
	{
		public Dictionary<MapSpawnType, RangeValue> amountLevelPerResource;
		public Dictionary<MapSpawnType, RangeValue> distancePerResource;
		public int totalAmount;

		public BiomeSpecificResourceSpawnDefs(ConfigEntity levelsConfig, ConfigEntity distancesConfig)
		{
			totalAmount = levelsConfig.GetValue<int>("total");
			amountLevelPerResource = ConfigUtils.ParseDictionarySpecificKey<MapSpawnType, RangeValue>(levelsConfig, "levels");
			// A missing distances config yields an empty dictionary rather than null, so lookups
			// need no null check on the dictionary itself.
			distancePerResource = distancesConfig == null ? new Dictionary<MapSpawnType, RangeValue>() : ConfigUtils.ParseDictionarySpecificKey<MapSpawnType, RangeValue>(distancesConfig);
		}
	}
	
	public class BiomeType : TypeBase
	{
		public string GenName { get; protected set; }
		public Sprite[] Sprites { get; protected set; }
		public RangeDefintions<Dictionary<MapSpawnType, float>> ResourceDifficultyModifiers { get; protected  set; }
		public RangeDefintions<Dictionary<IslandType, float>> IslandTypes { get; protected set; }
		public RaidPlanDefs RaidDefs { get; protected set; }
		public bool IsValidDestination { get; protected set; }
		public string PostProcessingName { get; protected set; }
		public Dictionary<ItemType, float> RelicChances { get; protected set; }
		public RangeValue DifficultyRange { get; protected set; }

		public RangeDefintions<Dictionary<EnemyTypeSetDef, RangeValue>> EnemySetsPerDifficulty { get; protected set; }

		public RangeDefintions<BiomeSpecificResourceSpawnDefs> ResourceSpawnDefsPerLevel { get; protected set; }

		public RangeDefintions<List<MapGenParams.MustHaveResource>> MustHaveResources { get; protected set; }

		protected override string TypeConfigKey => "biomes";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();

			GenName = configEntity.GetValue<string>("mapgen");
			PostProcessingName = configEntity.GetValue<string>("post-processing");
			// Null when the biome has no resource-difficulty child. The island-types, enemies and
			// res-levels tables below have no such check and expect their child to exist.
			ResourceDifficultyModifiers = configEntity.HasChild("resource-difficulty") ? new RangeDefintions<Dictionary<MapSpawnType, float>>(configEntity.GetValue<ConfigEntity>("resource-difficulty"))
				: null;
			IslandTypes = new RangeDefintions<Dictionary<IslandType, float>>(configEntity.GetValue<ConfigEntity>("island-types"));
			RaidDefs = new RaidPlanDefs(configEntity.GetChild("raids", false));
			IsValidDestination = configEntity.GetValueOrDefault("is-valid-dest", true);
			// ParseSet returns a set, so repeated sprite names collapse into one sprite entry.
			Sprites = ConfigUtils.ParseSet(configEntity, "sprites").Select(x => Utils.GetSprite("Sprites/Biomes", x)).ToArray();
			RelicChances = ConfigUtils.ParseDictionarySpecificKey<ItemType, float>(configEntity, "relic-chances");
			// Without config, the biome accepts any difficulty from 0 upward.
			DifficultyRange = configEntity.GetValueOrDefault("difficulty-range", new RangeValue(0, float.MaxValue));

			EnemySetsPerDifficulty = new RangeDefintions<Dictionary<EnemyTypeSetDef, RangeValue>>(configEntity.GetValue<ConfigEntity>("enemies"));
			// Every res-levels entry is built with the same res-distances config, which is read
			// again on each call of the lambda. When that config is absent, null is passed and the
			// constructor substitutes an empty dictionary.
			ResourceSpawnDefsPerLevel = new RangeDefintions<BiomeSpecificResourceSpawnDefs>(configEntity.GetValue<ConfigEntity>("res-levels"),
				(obj, key) => new BiomeSpecificResourceSpawnDefs((ConfigEntity)obj, configEntity.GetValueOrDefault<ConfigEntity>("res-distances")));

			// Set explicitly so biomes without must-have-resources report null.
			MustHaveResources = null;
			if (Config.HasChild("must-have-resources"))
			{
				// Each range entry must be a ConfigEntity whose children are keyed by a
				// MapSpawnType key. Within each child, every entry's key is parsed as a RangeValue
				// and its integer value passed with it. The result is one MustHaveResource per
				// entry.
				MustHaveResources = new RangeDefintions<List<MapGenParams.MustHaveResource>>(Config.GetChild("must-have-resources", false), (val, key) =>
				{
					var result = new List<MapGenParams.MustHaveResource>();
					var configEntityList = val as ConfigEntity;
					if (configEntityList == null)
					{
						// A value that is not an entity is logged and yields null for that range
						// instead of throwing.
						Utils.LogException($"Must have resources expected ConfigEntity but got {val.GetType().FullName} in path {Config.ConfigPath}");
						return null;
					}
					foreach (var resRangentity in configEntityList.GetChildEntities())
					{
						foreach (var keyvalue in ConfigUtils.ParseDictionary<int>(resRangentity))
						{
							result.Add(new MapGenParams.MustHaveResource(TypesManager.GetByKeyWithNull<MapSpawnType>(resRangentity.Key), keyvalue.Value, new RangeValue(keyvalue.Key)));
						}
					}
					return result;
				});
			}
		}

		/// <summary>
		/// Returns the stored dictionary itself, so a caller that modifies it changes this biome's
		/// relic chances.
		/// </summary>
		public Dictionary<ItemType, float> GetRelicChances()
		{
			return RelicChances;
		}
	}
}
