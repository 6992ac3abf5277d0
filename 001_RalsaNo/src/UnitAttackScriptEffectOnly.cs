/*
 * Attack effect without a moving projectile. The static factory spawns whichever
 * IAttackEffectScript prefab the attacker names. This implementation then waits on the
 * simulation's timePassed event to deliver the hit once after hitTime and remove itself after
 * effectTime.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UnitAttackScriptEffectOnly : MonoBehaviour, IAttackEffectScript
    {
        public float effectTime; // the effect lasts for this time, then is destroyed
        public float hitTime; // the onHit event is called after this amount of time
        public bool destroyOnHit;

        protected System.Action<MapEntityComponentAttackable> onHit;
        protected float passedTime;
        protected MapEntityComponentAttackable target;

        private void OnDestroy()
        {
            if (SystemsManager.Instance != null)
            {
                SystemsManager.Instance.PubsubManager.timePassed -= TimePassed;
            }
        }

        public static IAttackEffectScript CreateAttackEffect(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target, Vector3 spawnPos, Transform parent, System.Action<MapEntityComponentAttackable> onHit)
        {
            var bulletPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Projectiles", attacker.ProjectilePrefab ?? "BulletPrefab");
            var bullet = Object.Instantiate(bulletPrefab);
            bullet.transform.SetParent(parent);
            // SetParent keeps the world transform and so changes the local scale under a scaled
            // parent; the prefab's scale is restored afterwards.
            bullet.transform.localScale = bulletPrefab.transform.localScale;
            var bulletScript = bullet.GetComponent<IAttackEffectScript>();
            bulletScript.Initialize(attacker, target, spawnPos, onHit);
            return bulletScript;
        }

        public void Initialize(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target, Vector3 spawnPos, System.Action<MapEntityComponentAttackable> onHit)
        {
            this.onHit = onHit;
            this.target = target;
            var vector3 = target.TargetPosition.ToVector3(target.TargetHeight);
            transform.position = spawnPos;
            transform.forward = vector3 - transform.position;
            // This subscription is removed in OnDestroy; the effect is driven by simulation ticks,
            // not by Unity's Update.
            SystemsManager.Instance.PubsubManager.timePassed += TimePassed;
        }

        private void TimePassed(float deltaTime, float unscaledTime)
        {
            passedTime += deltaTime;

            if (passedTime >= hitTime && onHit != null)
            {
                onHit.Invoke(target);
                // Clearing onHit makes the hit fire only once, even though the event keeps
                // arriving.
                onHit = null;

                if (destroyOnHit && gameObject != null)
                {
                    Destroy(gameObject);
                }
            }

            // With hitTime 0.3 and effectTime 1, the hit fires on the first tick at or past 0.3 s,
            // and the object is destroyed on the first tick at or past 1 s.
            if (passedTime >= effectTime && gameObject != null)
            {
                Destroy(gameObject);
            }
        }
    }
}
