/*
 * Holds the charge-up settings of one active ability, read from its config entry in the
 * constructor. PlayerCharacter.StartAbilityCharging uses the sound, the effect prefabs, the slow
 * flag and the charge time. EndAbilityCharging then activates the stored Ability.
 */
using System.Security;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class AbilityChargeEffect {
        protected ConfigEntity config;
        public string ChargeSound { get; protected set; }
        public string EffectPrefab { get; protected set; }
        public string TargetEffectPrefab { get; protected set; }
        public float ChargeTime { get; protected set; }
        public bool IsLockCharacter { get; protected set; }
        public bool IsSlowCharacter { get; protected set; }
        public ActiveAbilityType Ability { get; protected set; }

        public AbilityChargeEffect(ConfigEntity config, ActiveAbilityType ability) {
            this.config = config;
            this.Ability = ability;

            // Only the charge time is read without a default. The optional keys below fall back to
            // null or false, and the player code treats that as no sound, no effect and no
            // slowdown.
            ChargeTime = config.GetValue<float>("time");

            ChargeSound = config.GetValueOrDefault("charging-sound", null as string);

            EffectPrefab = config.GetValueOrDefault("effect-prefab", null as string);
            TargetEffectPrefab = config.GetValueOrDefault("target-effect-prefab", null as string);

            IsLockCharacter = config.GetValueOrDefault("lock", false);
            IsSlowCharacter = config.GetValueOrDefault("slow", false);
        }
    }
}
