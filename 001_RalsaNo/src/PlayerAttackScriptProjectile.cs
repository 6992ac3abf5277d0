/*
 * Player projectile that slides from its spawn point out to weapon range over a fixed 0.25 s
 * lifetime, with a small random yaw spread.
 */
using UnityEngine;
using Infrastructure;
using Random = UnityEngine.Random;

namespace RalsaNo
{
    public class PlayerAttackScriptProjectile : PlayerAttackScriptBase
    {
        protected float totalTime;
        protected Vector3 startPos;
        protected Vector3 endPos;

        protected override void Update()
        {
            // time counts down from totalTime, so the lerp factor goes from 1 to 0 and the
            // position moves from startPos to endPos; with Range 10, halfway through it sits 5
            // units out.
            transform.position = Vector3.Lerp(endPos, startPos, time / totalTime);
            base.Update();
        }

        public void Initialize(WorldPosition facing, System.Action<MapEntityComponentAttackable> onHit, AttackerScript attacker, ItemComponentWeapon weapon, float maxOffsetAngle)
        {
            base.Initialize(facing, onHit, attacker, weapon);

            if (maxOffsetAngle > 0)
            {
                var angle = Random.Range(-maxOffsetAngle, maxOffsetAngle);
                transform.forward = Quaternion.Euler(0, angle, 0) * transform.forward;
            }
            
            startPos = transform.position;
            endPos = startPos + transform.forward.normalized * weapon.Range;
            totalTime = time = 0.25f;
        }

        public override void Initialize(WorldPosition facing, System.Action<MapEntityComponentAttackable> onHit, AttackerScript attacker, ItemComponentWeapon weapon)
        {
            // Defaults to a spread of up to 1 degree either side.
            Initialize(facing, onHit, attacker, weapon, 1f);
        }
    }
}
