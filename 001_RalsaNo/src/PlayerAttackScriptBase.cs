/*
 * Short-lived player attack hitbox. It lives for a countdown in simulation time, reports the first
 * valid target it touches through onHit, and by default destroys itself on hit. Initialize must be
 * called before any collision, because the hit test reads the weapon's attack tags.
 */
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    // This is an attack that doesn't have animation associated with it, just a visual effect
    public class PlayerAttackScriptBase : MonoBehaviour
    {
        [SerializeField] protected bool followParent = true;
        [SerializeField] protected bool destroyOnHit = true;
        [SerializeField] protected bool singleHit = true;

        protected System.Action<MapEntityComponentAttackable> onHit;
        protected float time;
        protected bool alreadyhit;
        protected HashSet<MapEntityComponentAttackable> hitTargets = new HashSet<MapEntityComponentAttackable>();
        protected ItemComponentWeapon weapon;

        protected virtual void OnTriggerEnter(Collider other)
        {
            // With singleHit set, one hit ends all further detection; when singleHit is off,
            // hitTargets still keeps any target from being hit twice.
            if (alreadyhit && singleHit)
            {
                return;
            }

            var attackable = other.GetComponent<MapEntityScript>()?.MapEntity.ThisMapEntity?.Attackable;

            if (attackable != null && (!hitTargets.Contains(attackable)) && attackable.IsAttackableByAnyTag(weapon.AttackTags))
            {
                hitTargets.Add(attackable);
                onHit.Invoke(attackable);
                alreadyhit = true;

                if (destroyOnHit)
                {
                    Destroy(gameObject);
                }
            }
        }

        protected virtual void OnCollisionEnter(Collision collision)
        {
            OnTriggerEnter(collision.collider);
        }

        protected virtual void Update()
        {
            // Counts down simulation time each frame; for example, the 0.2 s set in Initialize
            // lasts 10 frames at a 0.02 s frame time.
            time -= TimeManager.SimulationFrameTime;

            if (time <= 0)
            {
                Destroy(gameObject);
            }
        }

        public virtual void Initialize(WorldPosition facing, System.Action<MapEntityComponentAttackable> onHit, AttackerScript attackerScript, ItemComponentWeapon weapon)
        {
            transform.forward = facing.ToVector3();
            this.onHit = onHit;
            this.time = 0.2f;
            this.weapon = weapon;
            transform.position = attackerScript.projectileSpawnPos.position;

            if (followParent)
            {
                // Parenting to the spawn point resets local position and rotation, so the spawn
                // point's own orientation replaces the facing set above.
                transform.SetParent(attackerScript.projectileSpawnPos.transform);
                transform.localPosition = Vector3.zero;
                transform.localEulerAngles = Vector3.zero;
            }
        }
    }
}
