/*
 * Ranged charging weapon in which charge controls both accuracy and damage. Starting a charge
 * spawns an accuracy marker, holding updates its angle, and ending destroys it. Shots get a random
 * angle offset that shrinks linearly with charge. Damage is full only at near-full charge, and
 * otherwise a configured fraction.
 */
using Infrastructure;
using System;
using UnityEngine;

namespace RalsaNo
{
    public class RangedWeaponBehaviour : ChargingWeaponBehaviourBase
    {
        //< Settings for how much the weapon is off-target when not charged
        protected float maxOffsetAngle;

        //< Display's the inaccuracy when precision firing
        protected RangedAccuracyMarkerScript accuracyMarker;

        public RangedWeaponBehaviour(ItemComponentWeapon weapon,
            PlayerCharacter playerCharacter,
            int weaponIndex,
            ConfigEntity behaviourConfig) : base(weapon, playerCharacter, weaponIndex, behaviourConfig)
        {
            // Maximum offset angle at zero charge, read from the behaviour config.
            maxOffsetAngle = behaviourConfig.GetValue<float>("max-projectile-offset");
        }

        protected override void ChargingStarted()
        {
            base.ChargingStarted();

            // The marker starts at the projectile spawn point facing the attack direction, with
            // the full zero-charge offset.
            accuracyMarker = RangedAccuracyMarkerScript.CreateObject(WeaponScript.projectileSpawnPos, PlayerCharacterScript.Instance.attackFacingTransform.forward, maxOffsetAngle);
        }

        protected override void ChargingEnded()
        {
            base.ChargingEnded();

            // The null checks cover the case where no marker was created or it was already
            // destroyed.
            if (accuracyMarker != null && accuracyMarker.gameObject != null)
            {
                UnityEngine.Object.Destroy(accuracyMarker.gameObject);
            }

            accuracyMarker = null;
        }

        protected override void ChargingHeld(float deltaTime, float unscaledTime)
        {
            base.ChargingHeld(deltaTime, unscaledTime);

            // The base only calls ChargingHeld when MaxChargeTime > 0, after ChargingStarted has
            // created the marker, so this division and the marker access are reached only with a
            // charge time.
            accuracyMarker.SetAngle(GetMaxOffsetForCurrentCharge(currentCharge / weapon.MaxChargeTime));
        }

        protected override void CreateBullet(WorldPosition facing, float chargeLevelPercent)
        {

            PlayerAttackScriptBase bulletObjScript = UnityEngine.Object.Instantiate(ResourceLoader<PlayerAttackScriptBase>.GetResource("Prefabs/PlayerAttacks", weapon.ProjectilePrefab, false));

            // Only projectile scripts accept the offset; other script types are logged and
            // initialised without it.
            if (bulletObjScript is PlayerAttackScriptProjectile cast)
            {
                cast.Initialize(facing, (target) => EnemyHit(target, chargeLevelPercent), WeaponScript, weapon, GetMaxOffsetForCurrentCharge(chargeLevelPercent));
            }
            else
            {
                Utils.LogException("RangedWeaponBehaviour didn't get a ProjectileAttackScript projectile but a " + bulletObjScript.GetType().Name);
                bulletObjScript.Initialize(facing, (target) => EnemyHit(target, chargeLevelPercent), WeaponScript, weapon);
            }

            //< Play sound
            AudioManager.PlayClipAtPoint(weapon.ShootSoundEffect, playerCharacter.PlayerUnit.CenterPosition);

            //< Stop ready pos if not auto weapon
            if (!weapon.IsAuto)
            {
                // Keeps the local flag in step with the animator so the base Simulate raises the
                // ready pose again on the next press.
                WeaponScript.SetAttackReadyParam(false);
                isReadyAnimation = false;
            }
        }

        protected override float GetDamage(float chargeLevelPercent)
        {
            //< Takes time to get started
            float minPartialDmgRatio = GameConfig.Config.GetValue<float>("config.ranged-partial-strength");

            // Example: a charge of 0.99 or more deals full damage, while 0.5 deals Damage ×
            // ranged-partial-strength before variation.
            return GameUtils.GetRandomDamage(weapon.Damage * ((chargeLevelPercent >= 0.99) ? 1 : minPartialDmgRatio), weapon.DamageVariation);
        }

        protected float GetMaxOffsetForCurrentCharge(float chargeLevelPercent)
        {
            // Example: a max offset of 20° at 0.25 charge gives 15°, and full charge gives 0°.
            return (1 - chargeLevelPercent) * maxOffsetAngle;
        }
    }
}
