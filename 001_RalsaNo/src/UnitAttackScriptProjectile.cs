/*
 * Projectile fired by units. On Initialize it computes a straight path from the spawn point
 * through the target, out to the attacker's range plus an extra range from GameConfig. Each
 * simulation tick then moves it along that path at a fixed speed and destroys it at the end. Any
 * collider on the way whose entity is attackable by the attacker's tags is reported through onHit.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UnitAttackScriptProjectile : MonoBehaviour, IAttackEffectScript
    {
        [SerializeField] protected bool followParent = false;
        [SerializeField] protected bool destroyOnHit = true;
        [SerializeField] protected bool allowYMovement = false;
        [SerializeField] protected bool singleHit = true;

        public float speed;

        protected MapEntityComponentAttacker attacker;
        protected Vector3 startPos;
        protected Vector3 endPos;
        protected System.Action<MapEntityComponentAttackable> onHit;

        protected bool alreadyhit;
        protected HashSet<MapEntityComponentAttackable> hitTargets = new HashSet<MapEntityComponentAttackable>();

        private void OnDestroy()
        {
            if (SystemsManager.Instance != null)
            {
                SystemsManager.Instance.PubsubManager.timePassed -= TimePassed;
            }
        }

        protected virtual void OnTriggerEnter(Collider other)
        {
            // Collisions before Initialize are ignored, because the tag check needs the attacker.
            if (attacker == null)
            {
                return;
            }

            if (alreadyhit && singleHit)
            {
                return;
            }

            var attackable = other.GetComponent<MapEntityScript>()?.MapEntity.ThisMapEntity?.Attackable;

            if (attackable != null && (!hitTargets.Contains(attackable)) && attackable.IsAttackableByAnyTag(attacker.AttackTags))
            {
                hitTargets.Add(attackable);
                onHit?.Invoke(attackable);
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

        public void Initialize(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target, Vector3 spawnPos, System.Action<MapEntityComponentAttackable> onHit)
        {
            this.attacker = attacker;
            this.onHit = onHit;

            // A speed of 0.1 or less counts as unset.
            if (speed <= 0.1)
            {
                //this is just a fallback in case not specified
                speed = NumericConstants.TempBulletSpeed;
            }

            var targetPosition = target.TargetPosition.ToVector3(target.TargetHeight);

            var direction = targetPosition - spawnPos;

            if (!allowYMovement)
            {
                // Flattening keeps the shot level unless vertical movement is allowed, while the
                // facing set below still points at the real target.
                direction.y = 0;
            }

            // Example: with spawn (0,1,0) and target (3,0,4), the flattened direction is
            // (0.6,0,0.8); if range plus extra is 12, endPos is (7.2,1,9.6).
            endPos = spawnPos + direction.normalized * (attacker.Range + GameConfig.EnemyProjectileExtraRange);

            SystemsManager.Instance.PubsubManager.timePassed += TimePassed;

            transform.position = spawnPos;
            transform.forward = targetPosition - transform.position;
        }

        private void TimePassed(float deltaTime, float unscaledTime)
        {
            // MoveTowards never overshoots, so the position reaches endPos exactly and the
            // equality check can end the flight.
            transform.position = Vector3.MoveTowards(transform.position, endPos, speed * deltaTime);

            if (Utils.VectorsEqual(transform.position, endPos))
            {
                Destroy(gameObject);
            }
        }
    }
}
