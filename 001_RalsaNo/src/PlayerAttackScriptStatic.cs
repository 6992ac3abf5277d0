/*
 * Player attack effect that stays where it spawns; it differs from its base only by living 0.25 s
 * instead of 0.2 s.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class PlayerAttackScriptStatic : PlayerAttackScriptBase
    {
        protected float totalTime;

        protected override void Update()
        {
            base.Update();
        }

        public override void Initialize(WorldPosition facing, System.Action<MapEntityComponentAttackable> onHit,  AttackerScript attacker, ItemComponentWeapon weapon)
        {
            base.Initialize(facing, onHit, attacker, weapon);
            totalTime = time = 0.25f;
        }
    }
}
