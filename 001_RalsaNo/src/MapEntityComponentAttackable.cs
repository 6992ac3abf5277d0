/*
 * Gives a map entity the ability to be hit: it checks incoming attack tags, applies damage to the
 * entity's health component and shows hit feedback. When health reaches zero it also removes the
 * entity and triggers loot. Tags, sounds, the hit effect and an optional fixed damage come from
 * the component config. `InitAfterCaching` must run before `TakeDamage`, because it looks up the
 * sibling health component that `TakeDamage` writes to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MapEntityComponentAttackable : TypedMapEntityComponent
	{
		/// <summary>
		/// Parsed once in the constructor from this component's config; the properties below read
		/// straight from it.
		/// </summary>
		protected ComponentConfigData configData;

		public MapEntityComponentHealth MyHealth { get; protected set; }


		public float TargetHeight => NumericConstants.TempTargetHeight;

		public WorldPosition TargetPosition => MapEntity.CenterPosition;

		public HashSet<string> AttackTags => configData.attackTags;

		public string HitSoundEffect => configData.hitSound;

		public string DestroyedSoundEffect => configData.destroyedSound;

		public string HitEffectPrefab => configData.hitEffectPrefab;

		public MapEntityComponentAttackable(RalsaNo.State.MapEntityComponentAttackableState state, MapEntity entity) : base(state, entity) { configData = new ComponentConfigData(ComponentConfig); }

		/// <summary>
		/// Takes the first health component on the same entity; `First()` throws if the entity has
		/// none.
		/// </summary>
		public override void InitAfterCaching() {
			base.InitAfterCaching();
			MyHealth = MapEntity.GetComponentsOfType<MapEntityComponentHealth>().First();
		}

		/// <summary>
		/// Returns true as soon as one tag matches. An empty sequence gives false.
		/// </summary>
		public bool IsAttackableByAnyTag(IEnumerable<string> tags) {
			foreach (string tag in tags) {
				if (IsAttackableByTag(tag))
					return true;
			}
			return false;
		}

		public bool IsAttackableByTag(string tag) => AttackTags.Contains(tag);

		/// <summary>
		/// Returns true only when this hit kills the entity, so callers can tell a kill from a
		/// plain hit.
		/// </summary>
		public bool TakeDamage(float dmg, WorldPosition attackerPos, float dropChanceMul = 1) {
			// While the map's takeoff manager reports being in the air, a hit only plays its sound
			// and deals no damage.
			if (MapEntity.MapInstance.TakeoffManager.IsInAir) {
				AudioManager.PlayClipAtPoint(HitSoundEffect, MapEntity.CenterPosition);
				return false;
			}
			// A positive configured constant damage replaces the incoming amount. The config
			// default of -1 leaves the incoming damage unchanged.
			if (configData.constantDamage > 0)
				dmg = configData.constantDamage;
			MyHealth.ChangeHealth(-dmg);

			GameObject hitEffect = string.IsNullOrEmpty(HitEffectPrefab) ? null : ResourceLoader<GameObject>.GetResource("Prefabs/Effects", HitEffectPrefab);
			// Spawns the effect only when an attacker position is known, because that position
			// sets the effect's facing.
			if (attackerPos != null && hitEffect != null) {
				var effectObj = GameObject.Instantiate(hitEffect, MapEntity.CenterPosition.ToVector3(Map.FloorHeightManager.GetHeight(MapEntity.CenterPosition.ToGridPosition())), Quaternion.identity);
				// Points the effect along the flat direction from the target to the attacker. For
				// example, a target at (2,0) and an attacker at (5,0) give a direction of (3,0).
				effectObj.transform.forward = (attackerPos - MapEntity.CenterPosition).ToVector3(0);
			}
			AudioManager.PlayClipAtPoint(HitSoundEffect, MapEntity.CenterPosition);
			DamageDisplayNumberScript.CreateObject(MapEntity.CenterPosition, Mathf.RoundToInt(dmg));
			// A 0.01 threshold is used instead of exactly zero, so tiny leftover float amounts
			// still count as a kill.
			if (MyHealth.Health <= 0.01f) {
				TypedMapEntity? typedEntity = MapEntity as TypedMapEntity;
				if (typedEntity != null && !string.IsNullOrEmpty(typedEntity.MapEntityType.DeathPrefab)) {
					GameObject deathPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Other", typedEntity.MapEntityType.DeathPrefab);
					GameObject.Instantiate(deathPrefab, typedEntity.CenterPosition.ToVector3(typedEntity.MapInstance.FloorHeightManager.GetHeight(typedEntity.CenterPosition.ToGridPosition())), Quaternion.identity);
				}
				Map.RemoveMapEntity(MapEntity);
				AudioManager.PlayClipAtPoint(DestroyedSoundEffect, MapEntity.CenterPosition);
				GameUtils.GiveLootOnKill(MapEntity, dropChanceMul);
				return true;
			} else
				return false;
		}

		public class ComponentConfigData : ComponentConfigDataBase
		{
			public HashSet<string> attackTags;
			public string hitSound;
			public string destroyedSound;
			public float constantDamage;
			public string hitEffectPrefab;

			/// <summary>
			/// Only the tags have no default. The hit sound and hit effect fall back to fixed
			/// names, and the destroyed sound is null unless it is configured.
			/// </summary>
			public ComponentConfigData(ConfigEntity config) {
				attackTags = ConfigUtils.ParseSet(config, "tags");
				hitSound = config.GetValueOrDefault("hit-sound", "melee_hit");
				destroyedSound = config.GetValueOrDefault<string>("destroyed-sound", null);
				constantDamage = config.GetValueOrDefault("constant-damage", -1f);
				hitEffectPrefab = config.GetValueOrDefault("hit-effect", "EffectPlayerGothitPrefab");
			}
		}
	}
}
