/*
 * Tracks an entity's health as a fraction of its maximum, where the maximum comes from config and
 * passes through stat modifiers. Current health is derived as fraction times maximum, so a change
 * to the maximum scales current health with it. Every setter and `ReplaceData` raise
 * `onHealthChanged`.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MapEntityComponentHealth : TypedMapEntityComponent
	{
		public event Action? onHealthChanged;

		protected ComponentConfigData config;

		protected State.MapEntityComponentHealthState State => (State.MapEntityComponentHealthState)state;

		/// <summary>
		/// With a stored fraction of 0.5 and a maximum of 100, this is 50. If a modifier raises the
		/// maximum to 120, it becomes 60.
		/// </summary>
		public float Health => State.healthPercent * MaxHealth;

		public float MaxHealth => StatModifiersManager.Instance.ApplyModifiers(config.maxHealth, MapEntity, "max-health", MapEntity.MapEntityType.ModifierSpecifiers);

		public float HealthPercent => State.healthPercent;

		public float HealPerSecond => config.healPerSec;

		public Color HealthBarColor => config.fillColor;

		public MapEntityComponentHealth(State.MapEntityComponentHealthState state, MapEntity entity) : base(state, entity) {
			config = new ComponentConfigData(ComponentConfig);
		}

		/// <summary>
		/// At 50 out of 100, `ChangeHealth(-30)` stores 0.2. The result is capped at full health.
		/// </summary>
		public void ChangeHealth(float delta) {
			SetHealth(Health + delta);
		}

		public void ChangeHealthPercent(float deltaPercent) {
			SetHealth(Health + deltaPercent * MaxHealth);
		}

		public void SetHealth(float health) {
			State.healthPercent = Mathf.Min(1, health / MaxHealth);
			onHealthChanged?.Invoke();
		}

		public void SetHealthPercent(float healthPercent) {
			// The lower bound of 1/MaxHealth keeps at least one health point. For example, with a
			// maximum of 200 the stored fraction never drops below 0.005.
			State.healthPercent = Mathf.Clamp(healthPercent, 1 / MaxHealth, 1);
			onHealthChanged?.Invoke();
		}

		public void ReplaceData(ConfigEntity newConfig) {
			config = new ComponentConfigData(newConfig);
			State.configPath = newConfig.ConfigPath;
			onHealthChanged?.Invoke();
		}

		public class ComponentConfigData : ComponentConfigDataBase
		{
			public float maxHealth;
			public float healPerSec;
			public Color fillColor;

			/// <summary>
			/// Healing per second is 1/(cycles-to-heal) spread over the cycle length. For example,
			/// 4 cycles give 0.25 of full health per cycle. The bar color is looked up as
			/// "display.health-bar.&lt;color&gt;", and the color defaults to "player-color".
			/// </summary>
			public ComponentConfigData(ConfigEntity config) {
				maxHealth = ConfigUtils.ParseMultiNumber(config, ConfigConstants.PropertyHealth);
				float cycleTime = config.GetValueOrDefault("cycles-to-heal", -1f);
				float healPerCycle = 1 / cycleTime;
				healPerSec = healPerCycle / GameConfig.CycleTimeInSeconds;
				var colorKey = config.GetValueOrDefault("color", "player-color");
				fillColor = GameConfig.Config.GetValue<Color>($"display.health-bar.{colorKey}");
			}
		}
	}
}
