/*
 * Item-type component describing a player weapon: it parses attacker data such as damage, range,
 * cooldown, projectile and sounds, plus hand, charge time, heat, auto-fire and a behaviour config.
 * Most stats pass straight through to AttackerData, but Damage and MaxChargeTime are recomputed on
 * every read by applying the player unit's stat modifiers, filtered by the item's modifier
 * specifiers. CreateBehaviour instantiates the charging behaviour class named in the behaviour
 * config. The description text is built once at construction from base values only.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class ItemComponentWeapon : TypeComponent
	{
        public ItemType ItemType
        {
            get { return (ItemType)TypeEntity.Type; }
        }

        public MapEntityComponentAttacker.ComponentConfigData AttackerData { get; protected set; }

        public HashSet<string> AttackTags { get { return AttackerData.attackTags; } }
        /// <summary>
        /// Evaluated on each read against PlayerCharacter.Instance, so the value tracks the
        /// player's current damage modifiers.
        /// </summary>
        public float Damage { get { return StatModifiersManager.Instance.ApplyModifiers(AttackerData.damage, PlayerCharacter.Instance.PlayerUnit, dmgModifier, ItemType.ModifierSpecifiers); } }
        public HashSet<string> ModifierSpecifiers { get { return ItemType.ModifierSpecifiers; } }
        public float DamageVariation { get { return AttackerData.dmgVariation; } }
        public float Range { get { return AttackerData.range; } }
        public string ProjectilePrefab { get { return AttackerData.projectilePrefab; } }
        public string ShootSoundEffect { get { return AttackerData.shootSound; } }
        public string HitSoundEffect { get { return AttackerData.hitSound; } }
        public Vector3 ProjectileOffset { get { return AttackerData.projectilePosition; } }
		public float Cooldown { get {return AttackerData.cooldown;} }
		public float AnimationTime { get { return AttackerData.animTime;} }
		public int HandIndex {get; protected set;}

        protected float maxChargeTime;
        protected StatModifierType dmgModifier;
        protected StatModifierType chargeSpeedModifier;
        /// <summary>
        /// The charge-speed multiplier divides the base time and is floored at 0.1, so the result
        /// is at most ten times maxChargeTime; e.g. 2s with a multiplier of 1.25 gives 1.6s, and a
        /// multiplier of 0 gives 20s.
        /// </summary>
        public float MaxChargeTime { get { return maxChargeTime / Mathf.Max(0.1f ,StatModifiersManager.Instance.ApplyModifiers(1f, PlayerCharacter.Instance.PlayerUnit, chargeSpeedModifier, ItemType.ModifierSpecifiers)); } }

        public ConfigEntity WeaponBehaviourConfig { get; protected set; }

		public float HeatPerAttack { get; protected set; }
		public bool IsAuto {get; protected set;}

		public ItemComponentWeapon(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig) {
            if(!(entity.Type is ItemType)) {
                UnityEngine.Debug.LogException(new LoggedException("ItemComponentWeapon did not receive a ItemType but " + entity.Type.GetType().Name));
			}

			AttackerData = new MapEntityComponentAttacker.ComponentConfigData(componentConfig);
			HandIndex = componentConfig.GetValue<int>("hand");
            maxChargeTime = componentConfig.GetValue<float>("charge-time");
            WeaponBehaviourConfig = componentConfig.GetValue<ConfigEntity>("behaviour");

            // Heat and auto default to 0 and false; a heat of 0 selects the plain DPS line in the
            // description.
            HeatPerAttack = componentConfig.GetValueOrDefault("heat", 0f);
            IsAuto = componentConfig.GetValueOrDefault("auto", false);

            // The description reads only raw AttackerData values and HeatPerAttack, so it does not
            // depend on the modifier lookups that follow.
            DescriptionText = GetDesctiprionText();

            dmgModifier = TypesManager.GetByKeyWithNull<StatModifierType>("dmg");
            chargeSpeedModifier = TypesManager.GetByKeyWithNull<StatModifierType>("charge-speed");
        }

        public ChargingWeaponBehaviourBase CreateBehaviour(PlayerCharacter playerCharacter, int weaponIndex) {
            // The class name comes from the behaviour config's class property; the new instance
            // receives this weapon, the player, the weapon slot index and the behaviour config.
            return Utils.InstantiateByClass<ChargingWeaponBehaviourBase>(WeaponBehaviourConfig.GetValue<string>(ConfigConstants.PropertyClass),typeof(ChargingWeaponBehaviourBase), this, playerCharacter, weaponIndex, WeaponBehaviourConfig);
        }

		private string GetDesctiprionText()
		{
            var strb = new MyStringBuilder();
			float minDmg, maxDmg;
            GameUtils.GetDamageMinMax(AttackerData.damage, AttackerData.dmgVariation, out minDmg, out maxDmg);
			strb.AddTextNextLine(TextUtils.GetText("stats.range", AttackerData.range));
            strb.AddTextNextLine(TextUtils.GetText("stats.damage", minDmg.ToString("0.#") + " - " + maxDmg.ToString("0.#")));
            // Attack rate is the inverse of cooldown, e.g. a 0.25s cooldown shows 4.
            strb.AddTextNextLine(TextUtils.GetText("stats.attackrate", (1f / AttackerData.cooldown).ToString("0.#")));

            if (HeatPerAttack > 0f) {
                // A combo is the number of attacks that reaches 100 heat; sustained DPS spreads
                // the combo's damage over the overheat clear time, the no-use delay and the
                // cooldowns between the combo's attacks. Example: heat 30, damage 10, cooldown 0.5
                // gives 4 attacks and 40 damage over the clear time plus delay plus 1.5s.
                int neededAttacksForComboClear = Mathf.CeilToInt(100f / HeatPerAttack);
                float clearComboDmg = AttackerData.damage * neededAttacksForComboClear;
                float timeForStoppingCombo = GameConfig.OverheatClearTime + GameConfig.HeatNoUseBeforeDrop;
                float timeForNextCombo = (neededAttacksForComboClear - 1) * AttackerData.cooldown;
                float sustainedDPS = clearComboDmg / (timeForStoppingCombo + timeForNextCombo);

                strb.AddTextNextLine(TextUtils.GetText("stats.combosize", neededAttacksForComboClear));
                strb.AddTextNextLine(TextUtils.GetText("stats.sustained-dps", sustainedDPS.ToString("0.#")));
            } else {
                strb.AddTextNextLine(TextUtils.GetText("stats.dps", (AttackerData.damage / AttackerData.cooldown).ToString("0.#")));
            }

            if (IsAuto) {
                strb.AddTextNextLine(TextUtils.GetText("stats.autoattack"));
            }
			return strb.ToString();
		}
	}
}
