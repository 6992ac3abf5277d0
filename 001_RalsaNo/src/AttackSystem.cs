/*
 * Runs attacks each simulation step. Attack-task components from the units and objects managers
 * come in through a delayed register and are kept in a set. Simulate then checks animation timing,
 * range and cooldown before asking the displayed map's attack display to play the attack and
 * deliver damage. Adding or removing a task also switches the attacker's attacking mode on that
 * display.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo;
using UnityEngine;

namespace RalsaNo
{
	public class AttackSystem
	{
		public HashSet<MapEntityComponentAttackTask> attackTasks;
		public DelayedAddRegister<MapEntityComponentAttackTask> addRegistrer;
		protected StatModifierType dmgReceivedModifier;
		
		public AttackSystem(MapInstance map)
		{
			attackTasks = new HashSet<MapEntityComponentAttackTask>();
			// The register's handlers are AddAttackTask and RemoveAttackTask, and Simulate flushes
			// it through CallHandlers before iterating the tasks.
			addRegistrer = new DelayedAddRegister<MapEntityComponentAttackTask>(AddAttackTask, RemoveAttackTask);
			map.UnitsManager.RegisterComponentHandler<MapEntityComponentAttackTask>(addRegistrer.ObjectAdded, addRegistrer.ObjectRemoved);
			map.ObjectsManager.RegisterComponentHandler<MapEntityComponentAttackTask>(addRegistrer.ObjectAdded, addRegistrer.ObjectRemoved);
			dmgReceivedModifier = TypesManager.GetByKeyWithNull<StatModifierType>("receive-dmg");
		}

		public void AddAttackTask(MapEntityComponentAttackTask component)
		{
			attackTasks.Add(component);
			MapScript.DisplayedMapInstance.AttackDisplayManager.SetAttackingMode(component.Attacker, true);
		}

		public void RemoveAttackTask(MapEntityComponentAttackTask component)
		{
			attackTasks.Remove(component);
			MapScript.DisplayedMapInstance.AttackDisplayManager.SetAttackingMode(component.Attacker, false);
		}
		
		public void Simulate(float deltaTime)
		{
			var gameTime = SystemsManager.Instance.TimeManager.GameTime; 
			addRegistrer.CallHandlers();
			// Iterating a copy lets the set change during the loop, and the Contains check skips
			// tasks that were removed before their turn came.
			foreach(var task in attackTasks.GetCopy())
				if(attackTasks.Contains(task))
				{
					var attacker = task.Attacker;
					var attackable = task.Target;
					// While the previous attack's animation window is still running, the attacker
					// only keeps facing its target.
					if(task.AttackEndtime > gameTime)
					{
						MapScript.DisplayedMapInstance.AttackDisplayManager.FaceTarget(attacker, attackable);
						continue;
					}
					// Range is rechecked only after the first attack; before that, IsValid keeps
					// the value the task already had. Squared distances are compared, so a range
					// of 3 accepts a squared distance of up to 9.
					if(!task.FirstAttack)
					{
						var attrange = attacker.Range;
						var attackableObj = attackable.MapEntity;
						task.IsValid = attacker.MapEntity.GetDistanceSquared(attackableObj) <= attrange*attrange;
					}

					if(task.IsValid)
					{
						MapScript.DisplayedMapInstance.AttackDisplayManager.FaceTarget(attacker, attackable);
						if(attacker.IsCooldownComplete)
						{
							// The callback applies damage, either at once or when the projectile
							// reaches the target, and then plays the shoot sound.
							MapScript.DisplayedMapInstance.AttackDisplayManager.PerformAttack(attacker, () =>
							{
	                            void AttackTarget(MapEntityComponentAttackable hitTarget)
	                            {
		                            // The receive-dmg stat is applied to a base of 1 and clamped
		                            // at 0, so it acts as a damage factor; for a multiplier-type
		                            // stat whose modifiers sum to 0.25, damage is scaled by 1.25
		                            // before the random variation.
		                            var dmgModifier = Mathf.Max(0, StatModifiersManager.Instance.ApplyModifiers(1, hitTarget.MapEntity, dmgReceivedModifier, attacker.ModifierSpecifiers));
		                            var dmg = GameUtils.GetRandomDamage(attacker.Damage*dmgModifier, attacker.DamageVariation);
		                            AttackEffectsManager.Instance.TargetHit(hitTarget, dmg, attacker);
	                            }
	                            if(attacker.ProjectilePrefab != null)
		                            MapScript.DisplayedMapInstance.AttackDisplayManager.CreateProjectile(attacker, attackable, AttackTarget);
	                            else
		                            AttackTarget(attackable);
	                            AudioManager.PlayClipAtPoint(attacker.ShootSoundEffect, attacker.MapEntity.CenterPosition);
							});
							// Cooldown, end time and FirstAttack are set right after the attack
							// request, so the next animation window is measured from this step's
							// game time.
							attacker.ResetCooldown();
							task.AttackEndtime = gameTime + attacker.AnimationTime;
							task.FirstAttack = false;
						}
					}
				}
		}
	}
}
