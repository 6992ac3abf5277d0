/*
 * Deals splash damage around a struck target: every enemy unit within range of the target's
 * position takes the hit's damage times damageRatio. Both values are read from the config given to
 * the constructor, and the description shows the range and the ratio as a percentage.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class AttackEffectAoe : AttackEffectBase
    {
        public float range;
        public float damageRatio;

        public AttackEffectAoe(ConfigEntity config) : base (config)
        {
            range = config.GetValue<float>("range");
            damageRatio = config.GetValue<float>("dmg-ratio");
        }

        public override void DoAttackEffect(IAttacker attacker, MapEntityComponentAttackable target, float dmg)
        {
            var enemies = target.Map.UnitsManager.UnitPositionManager.GetUnitsInRange(
                target.TargetPosition, range,
                x => x.Type.IsEnemy
            );

            foreach(var enemy in enemies)
            {
                var enemyTarget = enemy.GetComponentOfType<MapEntityComponentAttackable>();
                // The struck target is skipped, so this effect only hurts the units around it. For
                // example, with dmg 40 and a ratio of 0.5, each other enemy in range takes 20.
                if(enemyTarget != target)
                {
                    enemyTarget?.TakeDamage(dmg * damageRatio, attacker.AttackerPosition);
                }
            }
        }

        protected override string GetDescriptionTextInternal()
        {
            return TextUtils.GetText(
                "attackeffects.aoe.desc",
                range,
                damageRatio.ToString("0%")
            );
        }
    }
}
