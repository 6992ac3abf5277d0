/*
 * Connects attack logic to the displayed game objects. For an attacker component it finds the
 * AttackerScript on its entity's displayed object and passes facing, attack-mode and attack calls
 * on to it. It also spawns projectile effects under a shared "Bullets" root. Script lookups are
 * cached per attacker and grouped per entity, and the script manager's entity-removed event clears
 * both caches so stale scripts are not reused. Create or Initialize must run before any other
 * call, because every lookup goes through the stored script manager.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class AttackDisplayManager : MonoBehaviour
    {
        public static AttackDisplayManager Create(Transform parent, MapEntityScriptManager scriptsManager, AttackSystem attackSystem)
        {
            var script = new GameObject("AttackDisplayManager").AddComponent<AttackDisplayManager>();
            script.transform.SetParent(parent);
            script.Initialize(scriptsManager, attackSystem);

            return script;
        }

        public void Initialize(MapEntityScriptManager scriptsManager, AttackSystem attackSystem)
        {
            this.entityScriptsManager = scriptsManager;
            this.attackSystem = attackSystem;
            // The bullets root is created at scene level, not under this manager's transform, so
            // spawned effects do not move with the manager.
            bulletsParent = new GameObject("Bullets").transform;
            // This subscription is paired with the unsubscribe in OnDestroy; without it, the
            // caches would keep scripts of entities that no longer exist.
            scriptsManager.onEntityRemoved += EntityRemoved;
        }

        private void OnDestroy()
        {
            if (entityScriptsManager != null)
            {
                entityScriptsManager.onEntityRemoved -= EntityRemoved;
            }
        }

        public void FaceTarget(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target)
        {
            var attackerScript = GetAttackerScript(attacker);

            if (attackerScript == null)
            {
                return;
            }

            // The script aims at the target point raised to its target height, while the Unit
            // facing below uses the flat difference between the target and the unit centre.
            var postion = target.TargetPosition.ToVector3(target.TargetHeight);
            attackerScript.FaceTarget(postion);
            var unit = attacker.MapEntity as Unit;

            if (unit != null)
            {
                unit.SetFacing(target.TargetPosition - unit.CenterPosition);
            }
        }

        public void SetAttackingMode(MapEntityComponentAttacker attacker, bool val)
        {
            var attackerScript = GetAttackerScript(attacker);

            if (attackerScript == null)
            {
                return;
            }
            
            attackerScript.SetAttackingMode(val);
        }
        
        public void PerformAttack(MapEntityComponentAttacker attacker, System.Action createProjectileCallback)
        {
            var attackerScript = GetAttackerScript(attacker);

            if (attackerScript == null)
            {
                return;
            }
            
            attackerScript.PerformAttack(createProjectileCallback, attacker.AnimationSpeed);
        }

        public void CreateProjectile(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target, System.Action<MapEntityComponentAttackable> onHit)
        {
            UnitAttackScriptEffectOnly.CreateAttackEffect(attacker, target, GetBulletPosition(attacker), bulletsParent, onHit);
        }

        protected void EntityRemoved(IDisplayedEntity entity)
        {
            if (attackerPerEntity.ContainsKey(entity))
            {
                foreach (var attacker in attackerPerEntity[entity])
                {
                    attackerScripts.Remove(attacker);
                }

                attackerPerEntity.Remove(entity);
            }
        }

        public AttackerScript GetAttackerScript(MapEntityComponentAttacker attacker)
        {
            // Returns the cached script, or looks it up on a miss. A failed lookup returns null
            // and is not cached, so a later call tries again.
            AttackerScript script = attackerScripts.GetOrDefault(attacker);

            if (script == null)
            {
                script = GeetNewAttackerScript(attacker);
            }

            return script;
        }

        protected AttackerScript GeetNewAttackerScript(MapEntityComponentAttacker attacker)
        {
            // Null when the entity has no displayed script yet, which is a quiet miss; a displayed
            // object without an AttackerScript component is logged instead.
            var mapEntityScript = entityScriptsManager.GetMapEntityScript(attacker.MapEntity);

            if (mapEntityScript == null)
            {
                return null;
            }

            var attackerScript = mapEntityScript.MonoBehaviour.GetComponent<AttackerScript>();

            if (attackerScript == null)
            {
                Debug.LogException(new LoggedException($"Couldn't find attacker script in object {mapEntityScript.MonoBehaviour.name}"));
                return null;
            }

            // Both caches are filled together so that EntityRemoved can find this attacker through
            // its entity.
            attackerScripts[attacker] = attackerScript;
            attackerPerEntity.GetOrAddNew(attacker.MapEntity).Add(attacker);

            return attackerScript;
        }

        protected Vector3 GetBulletPosition(MapEntityComponentAttacker attacker)
        {
            // The offset is rotated by the entity's Euler angles so it follows the entity's
            // facing: with a yaw of 90 degrees, an offset of (0,0,1) becomes (1,0,0).
            var offset = Quaternion.Euler(attacker.MapEntity.EulerAngles) * attacker.ProjectileOffset;
            var attackerScript = GetAttackerScript(attacker);

            if (attackerScript == null || attackerScript.projectileSpawnPos == null)
            {
                return attacker.MapEntity.CenterPosition.ToVector3() + offset;
            }

            return attackerScript.projectileSpawnPos.position + offset;
        }

        private Dictionary<MapEntityComponentAttacker, AttackerScript>
            attackerScripts = new Dictionary<MapEntityComponentAttacker, AttackerScript>();

        /// <summary>
        /// Groups cached attackers by entity, so removing one entity drops the entries of all its
        /// attackers.
        /// </summary>
        private Dictionary<IDisplayedEntity, HashSet<MapEntityComponentAttacker>> attackerPerEntity =
            new Dictionary<IDisplayedEntity, HashSet<MapEntityComponentAttacker>>();

        private MapEntityScriptManager entityScriptsManager;
        private AttackSystem attackSystem;
        private Transform bulletsParent;
    }
}
