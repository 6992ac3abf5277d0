/*
 * Gives a map entity an attack: which target tags it may hit, its damage, range, cooldown,
 * projectile and animation settings, plus a stats widget for selection UI. Damage goes through the
 * stat modifier system on every read, so modifiers take effect without rebuilding the config. The
 * cooldown lives in the component state as an absolute game time: `ResetCooldown` writes it and
 * `IsCooldownComplete` compares against it. `ReplaceData` swaps the whole config and records its
 * path in state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MapEntityComponentAttacker : TypedMapEntityComponent, ISelectedWidget, IAttacker
	{
		protected ComponentConfigData config;

		public HashSet<string> AttackTags => config.attackTags;

		/// <summary>
		/// Recomputed on every read by applying "dmg" modifiers for this entity's modifier
		/// specifiers to the configured base damage.
		/// </summary>
		public float Damage => StatModifiersManager.Instance.ApplyModifiers(config.damage, MapEntity, "dmg", MapEntity.MapEntityType.ModifierSpecifiers);

		public HashSet<string> ModifierSpecifiers => MapEntity.MapEntityType.ModifierSpecifiers;

		public float DamageVariation => config.dmgVariation;

		public float Range => config.range;
		/// <summary>
		/// The state's `nextAttack` is an absolute game time. The attack is ready once the clock
		/// reaches it.
		/// </summary>
		public bool IsCooldownComplete => State.nextAttack <= SystemsManager.Instance.TimeManager.GameTime;

		public string ProjectilePrefab => config.projectilePrefab;
		public string ShootSoundEffect => config.shootSound;
		public string HitSoundEffect => null;
		public Vector3 ProjectileOffset => config.projectilePosition;
		public float Cooldown => config.cooldown;
		public float AnimationTime => config.animTime;
		public float AnimationSpeed => config.animSpeed;

		public WorldPosition AttackerPosition => MapEntity.CenterPosition;

		public float OrderValue => 1;

		/// <summary>
		/// The base state object is cast to the attacker state. The cooldown time and config path
		/// are kept there.
		/// </summary>
		protected RalsaNo.State.MapEntityComponentAttackerState State => (RalsaNo.State.MapEntityComponentAttackerState)state;


		public MapEntityComponentAttacker(RalsaNo.State.MapEntityComponentAttackerState state, MapEntity entity) : base(state, entity) { config = new ComponentConfigData(ComponentConfig); }


		/// <summary>
		/// An entity never counts as a valid target for itself, even when its tags match. Otherwise
		/// at least one of this attacker's tags must be accepted by the target.
		/// </summary>
		public bool IsValidAttackable(MapEntityComponentAttackable attackable) {
			if (attackable.MapEntity == MapEntity)
				return false;
			foreach (string tag in AttackTags) {
				if (attackable.IsAttackableByTag(tag))
					return true;
			}
			return false;
		}

		/// <summary>
		/// With a cooldown of 2 at game time 10, `nextAttack` becomes 12, and `IsCooldownComplete`
		/// stays false until then.
		/// </summary>
		public void ResetCooldown() => State.nextAttack = SystemsManager.Instance.TimeManager.GameTime + config.cooldown;

		/// <summary>
		/// Rebuilds every config-derived value from the new config and stores its path in state.
		/// </summary>
		public void ReplaceData(ConfigEntity newConfig) {
			config = new ComponentConfigData(newConfig);
			State.configPath = newConfig.ConfigPath;
		}

		public UiWidgetBase CreateWidget() => UiWidgetStatsDisplay.Create(TextUtils.GetText("widgets.attacker.title"), null, GetStatsText, true);

		/// <summary>
		/// Effects from the config come first, followed by any the entity supplies for this target.
		/// When the entity returns null, only the configured effects are returned.
		/// </summary>
		public IEnumerable<AttackEffectBase> GetAttackEffects(MapEntityComponentAttackable target) {
			IEnumerable<AttackEffectBase>? localEffects = MapEntity.GetAttackEffects(target, null);
			if (localEffects != null)
				return config.attackEffects.Concat(localEffects);
			return config.attackEffects;
		}

		/// <summary>
		/// Attack rate is 1/cooldown and DPS is modified damage/cooldown. For example, damage 10
		/// with cooldown 2 shows a rate of 0.5 and a DPS of 5. The min–max range comes from
		/// spreading the damage by the variation.
		/// </summary>
		protected string GetStatsText() {
			MyStringBuilder sb = new MyStringBuilder();
			float damage = Damage;
			GameUtils.GetDamageMinMax(damage, DamageVariation, out float min, out float max);
			float cooldown = Cooldown;
			sb.AddTextNextLine(TextUtils.GetText("stats.range", Range));
			sb.AddTextNextLine(TextUtils.GetText("stats.damage", $"{min:0.#} - {max:0.#}"));
			sb.AddTextNextLine(TextUtils.GetText("stats.attackrate", (1 / cooldown).ToString("0.#")));
			sb.AddTextNextLine(TextUtils.GetText("stats.dps", (damage / cooldown).ToString("0.#")));
			return sb.ToString();
		}

		public class ComponentConfigData : ComponentConfigDataBase, IHasRangeDisplay
		{
			public HashSet<string> attackTags;
			public float damage;
			public float dmgVariation;
			public float range;
			public Vector3 projectilePosition;
			public float cooldown;
			public float animTime;
			public float animSpeed;
			public string projectilePrefab;
			public string shootSound;
			public string hitSound;
			public HashSet<AttackEffectBase> attackEffects;

			public float RangeDisplay => range;

			/// <summary>
			/// Cooldown and range use `GetValue` with no default, so they must be present in the
			/// config. Damage goes through the multi-number parser. Variation defaults to 0.2 and
			/// animation speed to 1.
			/// </summary>
			public ComponentConfigData(ConfigEntity config) {
				attackTags = ConfigUtils.ParseSet(config, ConfigConstants.PropertyTags);
				cooldown = config.GetValue<float>(ConfigConstants.PropertyCooldown);
				animTime = config.GetValueOrDefault("animtime", 0f);
				animSpeed = config.GetValueOrDefault("animspeed", 1f);
				damage = ConfigUtils.ParseMultiNumber(config, ConfigConstants.PropertyDamage);
				dmgVariation = config.GetValueOrDefault("dmg-variation", 0.2f);
				range = config.GetValue<float>(ConfigConstants.PropertyRange);
				projectilePosition = config.GetValueOrDefault(ConfigConstants.ProjectilePosition, Vector3.zero);
				projectilePrefab = config.GetValueOrDefault<string>(ConfigConstants.ProjectilePrefab, null);
				shootSound = config.GetValueOrDefault<string>("shoot-sound", null);
				hitSound = config.GetValueOrDefault<string>("hit-sound", null);
				attackEffects = new HashSet<AttackEffectBase>();
				// Each child of "attack-effects" becomes one effect object. The set stays empty
				// when that child is absent.
				if (config.HasChild("attack-effects")) {
					foreach (var effectConfig in config.GetChild("attack-effects").GetChildEntities())
						attackEffects.Add(AttackEffectBase.CreateFromConfig(effectConfig));
				}
			}
		}
	}
}
