/*
 * Attaches loot drops to a map entity type. The constructor resolves which loot set to use, builds
 * the modifier specifiers including a per-type "loot-<key>" entry, and reads a drop chance.
 * `GiveLoot` generates loot from that set and hands it to the map's loot pickup system at the
 * entity's center.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MapEntityTypeComponentDropLoot : TypeComponent, ILootGiver
	{
		public LootSetBase? LootSet { get; protected set; }
		public float DropChance { get; protected set; }
		public HashSet<string> ModifierSpecifiers { get; protected set; }
		protected MapEntityType MapEntityType => (MapEntityType)TypeEntity.Type;
		public object DropChanceEntity => this;

		public MapEntityTypeComponentDropLoot(Infrastructure.GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig) {
			if (entity.Type is not RalsaNo.MapEntityType)
				Debug.LogException(new LoggedException("MapEntityTypeComponentDropLoot did not receive a MapEntityType but " + entity.Type.GetType().Name));
			// The loot set key defaults to the entity type's own key. The value "~relics~" selects
			// the relic loot set instead of a lookup.
			string lootSet = componentConfig.GetValueOrDefault("loot-set", entity.Type.Key);
			if (lootSet == "~relics~")
				LootSet = new LootSetRelics();
			else if (TypesManager.Instance.HasEntity<LootSetType>(lootSet))
				LootSet = TypesManager.Instance.GetByKey<LootSetType>(lootSet)?.LootSet;
			else
				Debug.LogWarning("No lootset found " + lootSet + " for obj " + entity.Type.Config.ConfigPath);
			ModifierSpecifiers = ConfigUtils.ParseSet(componentConfig, "modifier-specifiers");
			// Adds a specifier unique to this entity type, so modifiers can target this type's
			// loot on its own.
			ModifierSpecifiers.Add("loot-" + entity.Type.Key);
			// The drop chance defaults to 1 when it is not configured.
			DropChance = componentConfig.GetValueOrDefault("drop-chance", 1f);
		}

		public void GiveLoot(MapEntity mapEntity) {
			// A type whose loot set could not be resolved only logs a warning and drops nothing.
			if (LootSet == null) {
				Debug.LogWarning("No loot set for " + ((mapEntity as TypedMapEntity)?.TypeBase?.Key ?? mapEntity.GetType().ToString()));
				return;
			}
			mapEntity.MapInstance.LootPickupSystem.AddLoot(LootSet.GenerateLoot(null), mapEntity.CenterPosition);
		}
	}
}
