using System;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Weapon or turret part of a displayed attacker: turns toward targets, shows the attacking
    /// state on its animator and creates the projectile through the callback given with each
    /// attack.
    /// </summary>
    public class AttackerScript : MonoBehaviour
    {
        /// <summary>
        /// Where projectiles start; when not set, projectiles start at the entity's center.
        /// </summary>
        public Transform projectileSpawnPos;

        /// <summary>
        /// The part turned toward the target; the object itself when not set.
        /// </summary>
        [SerializeField]
        protected Transform facingTransform;
        [SerializeField]
        protected Animator attackAnimator;
        [SerializeField]
        protected string attackTrigger = "Attack";
        [SerializeField]
        protected string attackingParam = "Attacking";

        protected Action createProjectileCallback;

        /// <summary>
        /// Turns horizontally toward the position; the height of the target is ignored.
        /// </summary>
        public void FaceTarget(Vector3 position)
        {
            var facing = facingTransform != null ? facingTransform : transform;
            var direction = position - facing.position;
            direction.y = 0;
            if (direction != Vector3.zero)
            {
                facing.forward = direction;
            }
        }

        public void SetAttackingMode(bool val)
        {
            if (attackAnimator != null && !string.IsNullOrEmpty(attackingParam))
            {
                attackAnimator.SetBool(attackingParam, val);
            }
        }

        public void PerformAttack(Action createProjectileCallback, float animSpeed = 1f)
        {
            this.createProjectileCallback = createProjectileCallback;
            TriggerAttackAnimation(animSpeed);
        }

        /// <summary>
        /// Plays the attack animation at the given speed and creates the projectile right away.
        /// </summary>
        protected virtual void TriggerAttackAnimation(float animSpeed)
        {
            if (attackAnimator != null)
            {
                attackAnimator.speed = animSpeed;
                attackAnimator.SetTrigger(attackTrigger);
            }
            createProjectileCallback?.Invoke();
        }
    }
}
