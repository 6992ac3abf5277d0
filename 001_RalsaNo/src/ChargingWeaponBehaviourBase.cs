/*
 * Drives a player weapon that charges while the attack button is held and attacks on release, or
 * every frame for auto weapons with no charge time. Simulate runs each frame and tracks charge,
 * the ready animation and the charging state. It calls the virtual hooks ChargingStarted,
 * ChargingHeld and ChargingEnded, which subclasses override for their charge displays.
 * PerformAttack turns the charge into a 0..1 level, starts the attack animation and sets heat and
 * cooldown. CreateBullet spawns the attack prefab, whose hit callback feeds EnemyHit and
 * GetDamage.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class ChargingWeaponBehaviourBase : IAttacker
    {
        protected ItemComponentWeapon weapon;
        protected PlayerCharacter playerCharacter;
        protected int weaponIndex;
        protected ConfigEntity behaviourConfig;
        protected MechWeaponScript _weaponScript;

        /// <summary>
        /// Seconds of charge held, clamped to [0, weapon.MaxChargeTime] and reset to 0 by
        /// PerformAttack.
        /// </summary>
        protected float currentCharge;

        /// <summary>
        /// True when the last non-cooldown frame counted as charging; releasing the button while it
        /// is true fires the attack, and the cooldown branch clears it.
        /// </summary>
        protected bool wasCharging;
        /// <summary>
        /// Mirrors the ready flag last sent to the weapon script, so SetAttackReadyParam is only
        /// called when the button state changes.
        /// </summary>
        protected bool isReadyAnimation;

        //< Auto could mean several things here.
        //< It's an auto weapon if it can auto attack
        //< Non auto weapons won't always be held (and might not have charge time?)
        protected bool auto;

        //< Cached stat modifiers
        protected StatModifierType dmgReceivedModifier;

        public ItemComponentWeapon Weapon => weapon;

        public WorldPosition AttackerPosition => playerCharacter.PlayerUnit.WorldPosition;

        public string HitSoundEffect => weapon.HitSoundEffect;

        /// <summary>
        /// Re-fetches the weapon script for this weapon's hand from PlayerCharacterScript when the
        /// cached one or its GameObject is gone.
        /// </summary>
        protected MechWeaponScript WeaponScript
        {
            get
            {
                if (_weaponScript == null || _weaponScript.gameObject == null)
                {
                    return _weaponScript = PlayerCharacterScript.Instance.weaponScripts[weapon.HandIndex];
                }

                return _weaponScript;
            }
        }

        public ChargingWeaponBehaviourBase(ItemComponentWeapon weapon, PlayerCharacter playerCharacter, int weaponIndex, ConfigEntity behaviourConfig)
        {
            this.weapon = weapon;
            this.playerCharacter = playerCharacter;
            this.weaponIndex = weaponIndex;
            this.behaviourConfig = behaviourConfig;

            currentCharge = 0;
            auto = weapon.IsAuto;
            dmgReceivedModifier = TypesManager.GetByKeyWithNull<StatModifierType>("receive-dmg");
        }

        /// <summary>
        /// While on cooldown, the early return leaves the ready animation untouched and clears
        /// wasCharging, so releasing a button held through the cooldown does not fire.
        /// </summary>
        public virtual void Simulate(float deltaTime, float unscaledTime, bool attackButtonHeld)
        {
            //< Stop if attacking
            if (playerCharacter.IsOnAttackCooldown)
            {
                wasCharging = false;
                return;
            }

            //< If pressed attack button -> set ready parameter regardless
            if (attackButtonHeld && !isReadyAnimation)
            {
                WeaponScript.SetAttackReadyParam(true);

                isReadyAnimation = true;
            }

            if (!attackButtonHeld && isReadyAnimation)
            {
                WeaponScript.SetAttackReadyParam(false);

                isReadyAnimation = false;
            }

            if (!attackButtonHeld)
            {
                //< No longer attacking -> perform attack
                if (wasCharging)
                {
                    // PerformAttack reads currentCharge before resetting it; ChargingEnded then
                    // lets subclasses tear down their charge displays.
                    PerformAttack();

                    ChargingEnded();
                }

                wasCharging = false;
                return;
            }

            //< Add new charge
            currentCharge = Mathf.Clamp(currentCharge + deltaTime, 0, weapon.MaxChargeTime);

            //< If any charge time was setup
            if (weapon.MaxChargeTime > 0)
            {
                //^ Inform if just started
                if (!wasCharging)
                {
                    ChargingStarted();
                }

                ChargingHeld(deltaTime, unscaledTime);
                wasCharging = true;
            }
            else
            {
                // With no charge time, an auto weapon attacks on every held frame the cooldown
                // allows, while a non-auto weapon only sets wasCharging so the release branch
                // fires it.
                if(auto)
                {
                    PerformAttack();
                }

                wasCharging = true;
                ChargingEnded();
                return;
            }
        }

        public virtual IEnumerable<AttackEffectBase> GetAttackEffects(MapEntityComponentAttackable target)
        {
            return playerCharacter.PlayerUnit.GetAttackEffects(target, weapon.ItemType.ModifierSpecifiers);
        }

        protected virtual void ChargingStarted()
        {

        }

        protected virtual void ChargingEnded()
        {
        }

        protected virtual void ChargingHeld(float deltaTime, float unscaledTime)
        {
        }

        protected virtual void PerformAttack()
        {
            playerCharacter.CancelAction();
            WorldPosition pointTargetVector = SystemsManager.Instance.InputManager.GetMapMousePositionWithOffset(NumericConstants.WeaponAimingHeightOffset) - playerCharacter.Position;
            //^ MaxValue is used to avoid FaceTarget to stop on animation turning
            PlayerCharacterScript.Instance.FaceTarget(pointTargetVector, float.MaxValue);

            // Example: 1.5 s charged on a 2 s weapon gives 0.75; weapons without charge time
            // always count as fully charged (1).
            float chargeLevelPercent = weapon.MaxChargeTime > 0 ? currentCharge / weapon.MaxChargeTime : 1;

            //< Charge strength is mapped to animations now
            PlayerCharacterScript.Instance.PerformAttack(WeaponScript, () =>
            {
                CreateBullet(SystemsManager.Instance.InputManager.GetMapMousePositionWithOffset(NumericConstants.WeaponAimingHeightOffset) - playerCharacter.Position, chargeLevelPercent);
            });

            playerCharacter.AttackAnimationRemaining = weapon.AnimationTime;
            playerCharacter.IncreaseHeat(weapon.HeatPerAttack);

            //< Reset charge on attack
            currentCharge = 0;

            // The cooldown makes the next Simulate calls return early until it expires.
            playerCharacter.SetAttackCooldown(weapon.Cooldown);
        }

        protected virtual void CreateBullet(WorldPosition facing, float chargeLevelPercent)
        {
            CreateBullet(facing, chargeLevelPercent, weapon.ProjectilePrefab);
        }

        protected virtual void CreateBullet(WorldPosition facing, float chargeLevelPercent, string prefabName)
        {
            PlayerAttackScriptBase newScript = UnityEngine.Object.Instantiate(ResourceLoader<PlayerAttackScriptBase>.GetResource("Prefabs/PlayerAttacks", prefabName, false));

            // The hit callback binds this shot's charge level, so later hits use the charge at
            // firing time.
            newScript.Initialize(facing, (target) => EnemyHit(target, chargeLevelPercent), WeaponScript, weapon);

            AudioManager.PlayClipAtPoint(weapon.ShootSoundEffect, playerCharacter.PlayerUnit.CenterPosition);
        }

        protected void EnemyHit(MapEntityComponentAttackable target, float chargeLevelPercent)
        {
            //< Apply any stat modifiers from player's status 
            float receivesDmgModifier = Mathf.Max(0, StatModifiersManager.Instance.ApplyModifiers(1, target.MapEntity, dmgReceivedModifier, weapon.ModifierSpecifiers));
            float usedAttack = GetDamage(chargeLevelPercent) * receivesDmgModifier;

            //< Inform all status effects of a attack
            AttackEffectsManager.Instance.TargetHit(target, usedAttack, this);
        }

        /// <summary>
        /// Example: with a min-attack-strength of 0.3 and a charge of 0.5, the ratio is 0.3 + 0.7 ×
        /// 0.5 = 0.65 of weapon.Damage, then randomised by DamageVariation.
        /// </summary>
        protected virtual float GetDamage(float chargeLevelPercent)
        {
            //< So you always do some damag
            float minAttack = GameConfig.Config.GetValue<float>("config.min-attack-strength");
            float maxPartial = 1 - minAttack;
            float partialDmg = maxPartial * chargeLevelPercent;
            float totalDmgRatio = minAttack + partialDmg;

            return GameUtils.GetRandomDamage(weapon.Damage * totalDmgRatio, weapon.DamageVariation);
        }
    }
}
